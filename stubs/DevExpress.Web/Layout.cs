// Stand-in for DevExpress.Web (ASPxFormLayout, layout items and groups, ASPxPageControl tab pages,
// ASPxGridViewTemplateReplacement): holds control state only, no rendering.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Utils;

namespace DevExpress.Web
{
    public class ASPxFormLayout : ASPxWebControl
    {
        public LayoutItemCollection Items { get; } = new LayoutItemCollection();

        public LayoutItemBase FindItemOrGroupByName(string name)
        {
            return Items.FindByName(name);
        }

        // Finds the editors placed in the layout items (at any group depth) by their ID.
        public override Control FindControl(string id)
        {
            Control found = Items.All().OfType<LayoutItem>().SelectMany(i => i.Controls).FirstOrDefault(c => c.ID == id);
            return found ?? base.FindControl(id);
        }
    }

    public class LayoutItemCollection : Collection<LayoutItemBase>
    {
        internal IEnumerable<LayoutItemBase> All()
        {
            foreach (LayoutItemBase item in this)
            {
                yield return item;
                var group = item as LayoutGroup;
                if (group != null)
                {
                    foreach (LayoutItemBase nested in group.Items.All())
                    {
                        yield return nested;
                    }
                }
            }
        }

        internal LayoutItemBase FindByName(string name)
        {
            return All().FirstOrDefault(i => i.Name == name);
        }
    }

    public class LayoutItemBase
    {
        public string Name { get; set; } = "";
        public string Caption { get; set; } = "";
        public bool ClientVisible { get; set; } = true;
        public bool Visible { get; set; } = true;
        public int ColSpan { get; set; } = 1;
    }

    public class LayoutItem : LayoutItemBase
    {
        public string FieldName { get; set; } = "";
        public List<Control> Controls { get; } = new List<Control>();
        public LayoutItemCaptionSettings CaptionSettings { get; } = new LayoutItemCaptionSettings();
        public Style CaptionStyle { get; } = new Style();
        public DefaultBoolean ShowCaption { get; set; } = DefaultBoolean.Default;
    }

    public class LayoutGroup : LayoutItemBase
    {
        public LayoutItemCollection Items { get; } = new LayoutItemCollection();
        public LayoutGroupBoxStyle GroupBoxStyle { get; } = new LayoutGroupBoxStyle();
    }

    public class LayoutItemCaptionSettings
    {
        public LayoutItemCaptionLocation Location { get; set; }
    }

    public class LayoutGroupBoxStyle
    {
        public Style Caption { get; } = new Style();
    }

    public enum LayoutItemCaptionLocation
    {
        NotSet,
        Left,
        Top
    }

    public class ASPxGridViewTemplateReplacement : Control
    {
        public GridViewTemplateReplacementType ReplacementType { get; set; }
    }

    public enum GridViewTemplateReplacementType
    {
        EditFormUpdateButton,
        EditFormCancelButton
    }

    public class ASPxPageControl : ASPxWebControl
    {
        public TabPageCollection TabPages { get; } = new TabPageCollection();
    }

    public class TabPageCollection : Collection<TabPage>
    {
        // Null when no page has the name.
        public TabPage FindByName(string name)
        {
            return this.FirstOrDefault(p => p.Name == name);
        }
    }

    public class TabPage
    {
        public string Name { get; set; } = "";
        public string Text { get; set; } = "";
        public bool ClientEnabled { get; set; } = true;
        public bool ClientVisible { get; set; } = true;
        public bool Visible { get; set; } = true;
    }
}
