namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Message Composite Key
    /// </summary>
    public record MessageKeyDTO
    {
        /// <summary>
        /// These fields back both the constructor and the init accessors, so a `with` expression or
        /// an object initializer can replace either part after construction.
        /// </summary>
        private readonly int _Ordinal;
        private readonly MessageTypes _MessageType;
        /// <summary>
        /// Preferred Constructor
        /// </summary>
        /// <param name="Ordinal">The Message Ordinal</param>
        /// <param name="MessageType">The Message Type for this Ordinal</param>
        public MessageKeyDTO(int Ordinal, MessageTypes MessageType)
        {
            this._Ordinal = Ordinal;
            this._MessageType = MessageType;
        }

        /// <summary>
        /// The Message Ordinal
        /// </summary>
        public int Ordinal { get => _Ordinal; init => _Ordinal = value; }

        /// <summary>
        /// The Message Type for this Ordinal
        /// </summary>
        public MessageTypes MessageType { get => _MessageType; init => _MessageType = value; }

        /// <summary>
        /// Default key
        /// </summary>
        public static MessageKeyDTO Default => new MessageKeyDTO(0, MessageTypes.Unknown);

        public override string ToString()
        {
            return $"Ordinal:{Ordinal} MT:{MessageType}";
        }

        /// <summary>
        /// Allows `var (ordinal, type) = key;` and returns the same values as the two properties.
        /// </summary>
        public void Deconstruct(out int Ordinal, out MessageTypes MessageType)
        {
            Ordinal = this.Ordinal;
            MessageType = this.MessageType;
        }
    }
}
