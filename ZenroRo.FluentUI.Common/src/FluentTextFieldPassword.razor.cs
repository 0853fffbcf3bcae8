/*
 * Subclasses the Fluent text field with a hook that stores a captured element reference in the
 * base Element property.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZenroRo.FluentUI.Common
{
    public class FluentTextFieldPassword : FluentTextField
    {

        public FluentTextFieldPassword() { }

        private void CaptureElementReference(global::Microsoft.AspNetCore.Components.ElementReference value) => base.Element = value;
    
    }
}
