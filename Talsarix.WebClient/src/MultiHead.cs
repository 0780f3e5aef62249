/*
 * Plain data holder for one header entry. Each value sits in a private field behind a get/set
 * property with no checks, so null or any string is accepted.
 */
namespace Talsarix.WebClient
{
    public class MultiHead
    {
        private string id;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        private string label;

        public string Label
        {
            get { return label; }
            set { label = value; }
        }

        private string fieldid;

        public string Fieldid
        {
            get { return fieldid; }
            set { fieldid = value; }
        }

        private string fieldlabel;

        public string Fieldlabel
        {
            get { return fieldlabel; }
            set { fieldlabel = value; }
        }

        /// <summary>
        /// Stays false, the bool default, until set.
        /// </summary>
        private bool isleaf;

        public bool Isleaf
        {
            get { return isleaf; }
            set { isleaf = value; }
        }

    }
}
