/*
 * Gives the stock feed's XML shape: a root ElitePILiveData element whose Line3 child text is a
 * caret-delimited string, which LiveDataAPI splits into key/value pairs.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZenroRo.Elite.TotalClient.ElitePlus.LiveData.StockFeed
{
    [SerializableAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class ElitePILiveData
    {

        private string line3Field;

        public string Line3
        {
            get
            {
                return this.line3Field;
            }
            set
            {
                this.line3Field = value;
            }
        }
    }
}
