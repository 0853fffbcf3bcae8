/*
 * Declares the type name strings that controls report through their Type property, and interfaces
 * for producing INI section lines, a section name, referenced file paths and a control list.
 */
using System;
using System.Collections.Generic;

namespace ZenroRo.ElitePI.DesignerV2
{
    public static class ControlTypes
    {
        /// <summary>
        /// MessageControl.Type returns Message and TimeDateDisplayControl.Type returns TimeDate.
        /// </summary>
        public const string Floor = "TFloorDisplay";
        public const string Message = "TFMTDisplay";
        public const string Arrow = "TArrowDisplay";
        public const string TimeDate = "TTimeDateDisplay";
        public const string Advanced = "AdvancedType";
        public const string EMS = "EMSType";
    }

    public interface IInifileLineProvider
    {
        IReadOnlyList<string> GetSectionLineItems(params Func<string, bool>[] OmitFuncs);
    }

    public interface ISectionLineItemsProvider
    {
        List<string> GetSectionLineItems();
    }

    public interface IInifileSectionProvider : IInifileLineProvider
    {
        string SectionName { get; }

        IReadOnlyList<string> GetSectionReferencedFilePaths();
    }

    internal interface IHasControls
    {
        List<Controls.Control> Controls { get; }
    }
}
