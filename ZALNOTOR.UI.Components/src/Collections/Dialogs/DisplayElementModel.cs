/*
 * Holds one display element's text and styling (font, colour, size, highlight and shadow settings,
 * bold, italic and underline flags, and alignment) as bindable state that raises PropertyChanged
 * whenever a value actually changes. Every property pairs a private backing field with a setter
 * that stores the value and raises the event only when the new value differs from the stored one.
 * The constructor assigns through those setters, and DEFAULT builds an instance with the same
 * empty, zero and false values the fields start with.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs;


/// <summary>
/// As a record, its generated equality and with-copies cover every instance field, including the
/// delegate field behind PropertyChanged. A with-copy therefore carries the original's subscribers,
/// and two models with equal values but different subscribers compare unequal.
/// </summary>
public record DisplayElementModel : INotifyPropertyChanged
{
    /// <summary>
    /// The starting values match what DEFAULT passes in, so building DEFAULT leaves every field as
    /// it already was.
    /// </summary>
    private string _text = string.Empty;
    private string _fontFace = string.Empty;
    private string _fontColorRGB = string.Empty;
    private int _fontSize = 12;
    private string _highlightDirection = string.Empty;
    private string _highlightStyle = string.Empty;
    private int _highlightDepth = 0;
    private string _highlightColorRGB = string.Empty;
    private string _shadowDirection = string.Empty;
    private string _shadowStyle = string.Empty;
    private int _shadowDepth = 0;
    private string _shadowColorRGB = string.Empty;
    private bool _bold = false;
    private bool _italic = false;
    private bool _underline = false;
    private string _alignment = string.Empty;

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// CallerMemberName makes the compiler pass the calling property's name, so each setter raises
    /// the event for itself; for example, the FontSize setter reports "FontSize". The
    /// null-conditional call does nothing when no handler is attached.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public string Text
    {
        get => _text;
        set
        {
            // Comparing before storing keeps repeated assignments silent: setting Text to "Hi"
            // twice raises PropertyChanged once, and string comparison here is by value rather
            // than by reference.
            if (_text != value)
            {
                _text = value;
                OnPropertyChanged();
            }
        }
    }
    public string FontFace
    {
        get => _fontFace;
        set
        {
            if (_fontFace != value)
            {
                _fontFace = value;
                OnPropertyChanged();
            }
        }
    }
    public string FontColorRGB
    {
        get => _fontColorRGB;
        set
        {
            if (_fontColorRGB != value)
            {
                _fontColorRGB = value;
                OnPropertyChanged();
            }
        }
    }
    public int FontSize
    {
        get => _fontSize;
        set
        {
            if (_fontSize != value)
            {
                _fontSize = value;
                OnPropertyChanged();
            }
        }
    }
    public string HighlightDirection
    {
        get => _highlightDirection;
        set
        {
            if (_highlightDirection != value)
            {
                _highlightDirection = value;
                OnPropertyChanged();
            }
        }
    }
    public string HighlightStyle
    {
        get => _highlightStyle;
        set
        {
            if (_highlightStyle != value)
            {
                _highlightStyle = value;
                OnPropertyChanged();
            }
        }
    }
    public int HighlightDepth
    {
        get => _highlightDepth;
        set
        {
            if (_highlightDepth != value)
            {
                _highlightDepth = value;
                OnPropertyChanged();
            }
        }
    }
    public string HighlightColorRGB
    {
        get => _highlightColorRGB;
        set
        {
            if (_highlightColorRGB != value)
            {
                _highlightColorRGB = value;
                OnPropertyChanged();
            }
        }
    }
    public string ShadowDirection
    {
        get => _shadowDirection;
        set
        {
            if(_shadowDirection != value)
            {
                _shadowDirection = value;
                OnPropertyChanged();
            }
        }
    }
    public string ShadowStyle
    {
        get => _shadowStyle;
        set
        {
            if(_shadowStyle != value)
            {
                _shadowStyle = value;
                OnPropertyChanged();
            }
        }
    }
    public int ShadowDepth
    {
        get => _shadowDepth;
        set
        {
            if(_shadowDepth != value)
            {
                _shadowDepth = value;
                OnPropertyChanged();
            }
        }
    }
    public string ShadowColorRGB
    {
        get => _shadowColorRGB;
        set
        {
            if(_shadowColorRGB != value)
            {
                _shadowColorRGB = value;
                OnPropertyChanged();
            }
        }
    }
    /// <summary>
    /// The same guard applies to a bool: Bold going from false to true raises one notification, and
    /// assigning true again raises none.
    /// </summary>
    public bool Bold
    {
        get => _bold;
        set
        {
            if(_bold != value)
            {
                _bold = value;
                OnPropertyChanged();
            }
        }
    }
    public bool Italic
    {
        get => _italic;
        set
        {
            if(_italic != value)
            {
                _italic = value;
                OnPropertyChanged();
            }
        }
    }
    public bool Underline
    {
        get => _underline;
        set
        {
            if(_underline != value)
            {
                _underline = value;
                OnPropertyChanged();
            }
        }
    }
    public string Alignment
    {
        get => _alignment;
        set
        {
            if(_alignment != value)
            {
                _alignment = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Assigns through the property setters rather than the fields, so each equality guard runs. No
    /// handler can be attached during construction, so nothing is raised, and arguments equal to a
    /// field's starting value (for example fontSize 12) leave that field unchanged.
    /// </summary>
    public DisplayElementModel(string text, string fontFace,
        string fontColorRGB, int fontSize,
        string highlightDirection, string highlightStyle, int highlightDepth, string highlightColorRGB,
        string shadowDirection, string shadowStyle, int shadowDepth, string shadowColorRGB,
        bool bold, bool italic, bool underline, string alignment)
    {
        Text = text;
        FontFace = fontFace;
        FontColorRGB = fontColorRGB;
        FontSize = fontSize;
        HighlightDirection = highlightDirection;
        HighlightStyle = highlightStyle;
        HighlightDepth = highlightDepth;
        HighlightColorRGB = highlightColorRGB;
        ShadowDirection = shadowDirection;
        ShadowStyle = shadowStyle;
        ShadowDepth = shadowDepth;
        ShadowColorRGB = shadowColorRGB;
        Bold = bold;
        Italic = italic;
        Underline = underline;
        Alignment = alignment;
    }

    /// <summary>
    /// Expression-bodied, so each access builds a fresh instance, and a caller can change the one
    /// it receives without affecting anyone else's DEFAULT.
    /// </summary>
    public static DisplayElementModel DEFAULT => new DisplayElementModel(
        string.Empty, string.Empty,
            string.Empty, 12,
            string.Empty, string.Empty, 0, string.Empty,
            string.Empty, string.Empty, 0, string.Empty,
            false, false, false, string.Empty);
}
