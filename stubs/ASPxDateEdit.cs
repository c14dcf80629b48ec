// Stand-in for DevExpress's ASPxDateEdit, which no registry here serves: a plain text box that
// shows Value in EditFormatString and reads the posted text back with the same format.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxEditors
{
    public class ASPxDateEdit : WebControl, IPostBackDataHandler
    {
        public string EditFormatString
        {
            get { return (string)ViewState["EditFormatString"] ?? "d"; }
            set { ViewState["EditFormatString"] = value; }
        }

        public object Value
        {
            get { return ViewState["Value"]; }
            set { ViewState["Value"] = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (Value != null)
                writer.AddAttribute(HtmlTextWriterAttribute.Value, Convert.ToDateTime(Value).ToString(EditFormatString, CultureInfo.InvariantCulture));
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            DateTime date;
            string text = postCollection[postDataKey];
            Value = DateTime.TryParseExact(text, EditFormatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? (object)date : null;
            // Always returns false and RaisePostDataChangedEvent is empty, so no change event ever
            // fires, unlike DevExpress's control, which raises ValueChanged when the date changes.
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }
    }
}
