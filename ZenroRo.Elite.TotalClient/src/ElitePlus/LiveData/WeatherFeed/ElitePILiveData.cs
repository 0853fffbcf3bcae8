/*
 * Gives the weather feed's XML shape: a root ElitePILiveData element whose Line2 child text is a
 * caret-delimited string, which LiveDataAPI splits into key/value pairs.
 */
namespace ZenroRo.Elite.TotalClient.ElitePlus.LiveData.WeatherFeed
{
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class ElitePILiveData
    {

        private string line2Field;

        public string Line2
        {
            get
            {
                return this.line2Field;
            }
            set
            {
                this.line2Field = value;
            }
        }
    }
}
