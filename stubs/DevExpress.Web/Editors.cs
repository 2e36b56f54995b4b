// Stand-in for DevExpress.Web editors (ASPxTextBox, ASPxComboBox, ASPxDateEdit, ...), ASPxButton,
// ASPxUploadControl and ASPxHtmlEditor: hold their values and settings only, no rendering.
using System;
using System.Collections.ObjectModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web
{
    public class ASPxEditBase : ASPxWebControl
    {
        public virtual object Value { get; set; }
        public bool ReadOnly { get; set; }
    }

    // Text is the value as a string ("" when there is none).
    public class ASPxTextEdit : ASPxEditBase
    {
        public virtual string Text
        {
            get { return Value == null ? "" : Value.ToString(); }
            set { Value = value; }
        }

        public string DisplayFormatString { get; set; } = "";
    }

    public class ASPxTextBox : ASPxTextEdit
    {
        public bool Password { get; set; }
        public ValidationSettings ValidationSettings { get; } = new ValidationSettings();
    }

    public class ASPxMemo : ASPxTextEdit
    {
    }

    // The value is a decimal; text that is not a number leaves it empty.
    public class ASPxSpinEdit : ASPxTextEdit
    {
        public override string Text
        {
            get { return base.Text; }
            set
            {
                decimal number;
                Value = decimal.TryParse(value, out number) ? (object)number : null;
            }
        }
    }

    // DateTime.MinValue stands for an empty editor (Value null).
    public class ASPxDateEdit : ASPxTextEdit
    {
        public DateTime Date
        {
            get { return Value == null ? DateTime.MinValue : Convert.ToDateTime(Value); }
            set { Value = value == DateTime.MinValue ? null : (object)value; }
        }

        public string EditFormatString { get; set; } = "";
    }

    public class ASPxTimeEdit : ASPxTextEdit
    {
        public System.DateTime DateTime
        {
            get { return Value == null ? System.DateTime.MinValue : Convert.ToDateTime(Value); }
            set { Value = value == System.DateTime.MinValue ? null : (object)value; }
        }
    }

    public class ASPxCheckBox : ASPxEditBase
    {
        public bool Checked
        {
            get { return Value is bool && (bool)Value; }
            set { Value = value; }
        }
    }

    // The selected item is the first item whose value matches Value (compared as text).
    public class ASPxListEdit : ASPxEditBase
    {
        public ListEditItemCollection Items { get; } = new ListEditItemCollection();
        public object DataSource { get; set; }
        public string TextField { get; set; } = "";
        public string ValueField { get; set; } = "";

        public int SelectedIndex
        {
            get { return Items.IndexOfValue(Value); }
            set { Value = value >= 0 && value < Items.Count ? Items[value].Value : null; }
        }

        public ListEditItem SelectedItem
        {
            get
            {
                int index = SelectedIndex;
                return index < 0 ? null : Items[index];
            }
        }

        public string DataSourceID { get; set; } = "";

        // Rebuilds Items from DataSource, or from the rows the data source control named by DataSourceID (or set
        // as DataSource) selects; without either the items stay as they are.
        public override void DataBind()
        {
            object source = DataSource;
            for (Control container = NamingContainer; source == null && container != null && DataSourceID != ""; container = container.NamingContainer)
            {
                source = container.FindControl(DataSourceID);
            }
            var dataSource = source as IDataSource;
            if (dataSource != null)
            {
                dataSource.GetView("").Select(DataSourceSelectArguments.Empty, rows => source = rows);
            }
            if (source == null)
            {
                return;
            }
            Items.Clear();
            foreach (object row in DataRows.Of(source))
            {
                object value = string.IsNullOrEmpty(ValueField) ? row : DataRows.Field(row, ValueField);
                object text = string.IsNullOrEmpty(TextField) ? value : DataRows.Field(row, TextField);
                Items.Add(Convert.ToString(text), value);
            }
        }
    }

    public class ASPxComboBox : ASPxListEdit
    {
        // Setting a text selects the item with that text; other text is kept as the value.
        public string Text
        {
            get
            {
                ListEditItem item = SelectedItem;
                return item != null ? item.Text : Value == null ? "" : Value.ToString();
            }
            set
            {
                int index = Items.IndexOfText(value);
                Value = index >= 0 ? Items[index].Value : value;
            }
        }
    }

    public class ASPxRadioButtonList : ASPxListEdit
    {
        public RepeatDirection RepeatDirection { get; set; } = RepeatDirection.Vertical;
    }

    public class ListEditItem
    {
        public ListEditItem(string text, object value)
        {
            Text = text;
            Value = value;
        }

        public string Text { get; set; }
        public object Value { get; set; }
    }

    public class ListEditItemCollection : Collection<ListEditItem>
    {
        public ListEditItem Add(string text, object value)
        {
            var item = new ListEditItem(text, value);
            Add(item);
            return item;
        }

        internal int IndexOfValue(object value)
        {
            for (int i = 0; value != null && i < Count; i++)
            {
                if (Equals(this[i].Value, value) || Convert.ToString(this[i].Value) == Convert.ToString(value))
                {
                    return i;
                }
            }
            return -1;
        }

        internal int IndexOfText(string text)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Text == text)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// Declares no Click event, so no server click handler can ever run, unlike the DevExpress
    /// button, which raises Click on postback.
    /// </summary>
    public class ASPxButton : ASPxWebControl
    {
    }

    /// <summary>
    /// Has no UploadedFiles or FileUploadComplete, so no uploaded file ever arrives, unlike the
    /// DevExpress upload control.
    /// </summary>
    public class ASPxUploadControl : ASPxWebControl
    {
        public UploadControlValidationSettings ValidationSettings { get; } = new UploadControlValidationSettings();
    }

    public class UploadControlValidationSettings
    {
        /// <summary>
        /// Only stored: nothing compares file sizes with it or shows MaxFileSizeErrorText, unlike
        /// DevExpress, which rejects larger uploads with that text.
        /// </summary>
        public long MaxFileSize { get; set; }
        public string MaxFileSizeErrorText { get; set; } = "";
    }
}

namespace DevExpress.Web.ASPxHtmlEditor
{
    public class ASPxHtmlEditor : ASPxWebControl
    {
        public string Html { get; set; } = "";
        public HtmlEditorResizeSettings SettingsResize { get; } = new HtmlEditorResizeSettings();
        public HtmlEditorDialogSettings SettingsDialogs { get; } = new HtmlEditorDialogSettings();
    }

    public class HtmlEditorResizeSettings
    {
        public bool AllowResize { get; set; }
    }

    public class HtmlEditorDialogSettings
    {
        public InsertImageDialogSettings InsertImageDialog { get; } = new InsertImageDialogSettings();
    }

    public class InsertImageDialogSettings
    {
        public HtmlEditorImageUploadSettings SettingsImageUpload { get; } = new HtmlEditorImageUploadSettings();
    }

    public class HtmlEditorImageUploadSettings
    {
        public UploadControlValidationSettings ValidationSettings { get; } = new UploadControlValidationSettings();
        public HtmlEditorFileSystemSettings FileSystemSettings { get; } = new HtmlEditorFileSystemSettings();
    }

    public class HtmlEditorFileSystemSettings
    {
        public string UploadFolder { get; set; } = "";
    }

    public class HtmlCorrectingEventArgs : EventArgs
    {
        public HtmlCorrectingEventArgs(string html)
        {
            Html = html;
        }

        public string Html { get; set; }
    }
}
