// Stand-in for CrystalDecisions.Shared (ConnectionInfo, TableLogOnInfo, export and object kinds):
// plain holders of the values the report code sets.
namespace CrystalDecisions.Shared
{
    public enum ExportFormatType
    {
        NoFormat = 0,
        PortableDocFormat = 5
    }

    public enum ReportObjectKind
    {
        FieldObject,
        TextObject,
        SubreportObject
    }

    public class ConnectionInfo
    {
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public bool IntegratedSecurity { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
    }

    public class TableLogOnInfo
    {
        public TableLogOnInfo()
        {
            ConnectionInfo = new ConnectionInfo();
        }

        public string TableName { get; set; }
        public ConnectionInfo ConnectionInfo { get; set; }
    }
}
