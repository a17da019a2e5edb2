/*
 * Holds one registration pairing a group name, a table name and a filename column with an
 * IFileSyncHandler. Every value is settable after construction, and none is validated, so null or
 * empty names are stored as given. Whatever reads a registration must handle those cases.
 */
namespace Alralor.Synchronisation.Client
{
    internal class FileSyncRegistration
    {
        private string _groupName;
        private string _tableName;
        private string _filenameColumn;
        private IFileSyncHandler _handler;

        public FileSyncRegistration(string groupName, string tableName, string filenameColumn, IFileSyncHandler handler)
        {
            _groupName = groupName;
            _tableName = tableName;
            _filenameColumn = filenameColumn;
            _handler = handler;
        }

        public string GroupName
        {
            get { return _groupName; }
            set { _groupName = value; }
        }

        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        public string FilenameColumn
        {
            get { return _filenameColumn; }
            set { _filenameColumn = value; }
        }

        public IFileSyncHandler Handler
        {
            get { return _handler; }
            set { _handler = value; }
        }
    }
}
