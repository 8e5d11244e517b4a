/*
 * Describes one OS troubleshooter by id, name, description and category, the four values OsService
 * reads from each index XML file.
 */
namespace BrariRo.Model.Os
{
    public class OsDiag
    {
        public string Id
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string Category
        {
            get;
            set;
        }
    }
}
