/*
 * Describes one navigation menu entry with its link, image, group and ordering values.
 */
namespace CYRINO.CORE.Entities
{
    public class NavBarMenuEntity
    {
        public int ID { get; set; }
        /// <summary>
        /// The class holds no reference to other entries, so links between entries come only from
        /// these integer values. Each defaults to 0.
        /// </summary>
        public int ParentIndex { get; set; }
        public int ItemIndex { get; set; }
        public string MenuName { get; set; }
        public string MenuGroup { get; set; }
        public string NavigateURL { get; set; }
        public string ImageURL { get; set; }
        public int DisplayOrder { get; set; }
        public string Target { get; set; }
        public string ToolTip { get; set; }
        public string ModuleName { get; set; }
        public string MenuInstructions { get; set; }

    }
}
