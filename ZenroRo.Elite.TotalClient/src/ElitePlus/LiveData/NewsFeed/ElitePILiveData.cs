/*
 * Defines the XmlSerializer shape of the news feed: a root ElitePILiveData element holding one
 * Line1 element. Line1 carries a news list of newsitem elements, and its loose text nodes land in
 * Text. The properties just wrap their fields. XML names follow the C# member names exactly,
 * because only newsitem is renamed through an attribute. LiveDataAPI deserializes into these
 * classes and reads Line1's news items and its last text node.
 */
namespace ZenroRo.Elite.TotalClient.ElitePlus.LiveData.NewsFeed
{
    /// <summary>
    /// With AnonymousType set and no ElementName given, the root element name is taken from the
    /// class name, ElitePILiveData.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class ElitePILiveData
    {

        private ElitePILiveDataLine1 line1Field;

        public ElitePILiveDataLine1 Line1
        {
            get
            {
                return this.line1Field;
            }
            set
            {
                this.line1Field = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ElitePILiveDataLine1
    {
        /// <summary>
        /// As a public field, lineNumber is read as a lineNumber element and keeps the value 1 when
        /// the XML has none.
        /// </summary>
        public byte lineNumber = 1;

        private ElitePILiveDataLine1Newsitem[] newsField;

        private string[] textField;

        /// <summary>
        /// Maps a news wrapper element whose newsitem children fill the array; IsNullable false
        /// means no entry is written with xsi:nil.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("newsitem", IsNullable = false)]
        public ElitePILiveDataLine1Newsitem[] news
        {
            get
            {
                return this.newsField;
            }
            set
            {
                this.newsField = value;
            }
        }

        /// <summary>
        /// XmlText on a string array gathers each text node sitting between Line1's child elements,
        /// in document order.
        /// </summary>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string[] Text
        {
            get
            {
                return this.textField;
            }
            set
            {
                this.textField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ElitePILiveDataLine1Newsitem
    {

        private string linkidField;

        private string headField;

        private string storyField;

        /// <summary>
        /// pubDate stays a string here and is only converted to a DateTime when LiveDataAPI builds
        /// the news item DTOs.
        /// </summary>
        private string pubDateField;

        public string linkid
        {
            get
            {
                return this.linkidField;
            }
            set
            {
                this.linkidField = value;
            }
        }

        public string head
        {
            get
            {
                return this.headField;
            }
            set
            {
                this.headField = value;
            }
        }

        public string story
        {
            get
            {
                return this.storyField;
            }
            set
            {
                this.storyField = value;
            }
        }

        public string pubDate
        {
            get
            {
                return this.pubDateField;
            }
            set
            {
                this.pubDateField = value;
            }
        }
    }
}
