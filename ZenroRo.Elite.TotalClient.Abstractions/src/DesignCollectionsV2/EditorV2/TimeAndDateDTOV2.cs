namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

using System.Diagnostics.CodeAnalysis;

/// <summary>
/// The TimeAndDateControl's DTO. This control should be considered final because of the way the device exists.
/// <para>
/// Time and date formats have strict rules, which are not defined here. Invalid formats values are supposed to crash the Device.
/// </para>
/// </summary>
public record TimeAndDateDTOV2: ControlDTOV2
{
    /// <summary>
    /// Creates a new instance with an empty preview text URL.
    /// </summary>
    [SetsRequiredMembers]
    public TimeAndDateDTOV2()
        : base()
    {
        // The required format strings are not set here, yet SetsRequiredMembers lets callers skip
        // them, so both can stay null until they are assigned.
        this.PreviewTextURL = string.Empty;
    }

    /// <summary>
    /// Required to be overriden in inheritance hierachy of derived types.
    /// </summary>
    protected override Type EqualityContract => typeof(TimeAndDateDTOV2);

    /// <summary>
    /// The text line format for the top line.
    /// </summary>
    public required string FirstLineFormat { get; init; }

    /// <summary>
    /// The text line format for the bottom line.
    /// </summary>
    public required string SecondLineFormat { get; init; }

    /// <summary>
    /// This is a powers that be, override of the normal property.
    /// </summary>
    public new string? PreviewTextURL { get; init; }

    /// <summary>
    /// Required for cute printing the definition of the control in the logs.
    /// </summary>
    /// <returns>SimpleName (MemberList).</returns>
    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("TimeAndDateDTOV2");
        builder.Append(" { ");
        // PrintMembers always returns true here, so a space is always added before the closing
        // brace.
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');

        return builder.ToString();
    }

    /// <summary>
    /// Controls the printing of the definition of the control.
    /// </summary>
    /// <param name="builder">String Builder.</param>
    /// <returns>false or true.</returns>
    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        // A comma is added only when the base printed something, to avoid a leading separator.
        if(base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("FirstLineFormat = ");
        builder.Append(FirstLineFormat);
        builder.Append(", SecondLineFormat = ");
        builder.Append(SecondLineFormat);
        builder.Append(", PreviewTextURL = ");
        builder.Append(PreviewTextURL);

        return true;
    }

    /// <summary>
    /// Compares a date time control's base for equality with another instance of the same class.
    /// Covers all not modifiable members and a few modifiable ones.
    /// </summary>
    /// <param name="other">An instance of another TimeAndDateControl.</param>
    /// <returns>True if they are the same or false.</returns>
    public virtual bool Equals(TimeAndDateDTOV2? other) =>
        ReferenceEquals(this, other) ||
        (base.Equals(other) &&
        EqualityComparer<string>.Default.Equals(this.FirstLineFormat, other!.FirstLineFormat) &&
        EqualityComparer<string>.Default.Equals(this.SecondLineFormat, other.SecondLineFormat) &&
        EqualityComparer<string>.Default.Equals(this.PreviewTextURL, other.PreviewTextURL));

    /// <summary>
    /// Combines the unique properties as a good hash function.
    /// </summary>
    /// <returns>And integer combined hashcode.</returns>
    public override int GetHashCode() =>
        ((base.GetHashCode() * -1521134295
        + EqualityComparer<string>.Default.GetHashCode(this.FirstLineFormat!)) * -1521134295
        + EqualityComparer<string>.Default.GetHashCode(this.SecondLineFormat!)) * -1521134295
        + EqualityComparer<string>.Default.GetHashCode(this.PreviewTextURL!);

    /// <summary>
    /// Copy constructor is likely not needed and not helpful for the TimeAndDate class.
    /// </summary>
    /// <param name="original">An existing instance from which to copy values.</param>
    [SetsRequiredMembers]
    protected TimeAndDateDTOV2(TimeAndDateDTOV2 original)
        : base(original)
    {
        // Members are copied by reference, which is fine because strings are immutable; this
        // constructor backs the with-expressions.
        this.FirstLineFormat = original.FirstLineFormat;
        this.SecondLineFormat = original.SecondLineFormat;
        this.PreviewTextURL = original.PreviewTextURL;
    }
}
