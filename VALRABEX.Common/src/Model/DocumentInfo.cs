/*
 * Plain data record of a document's id, name, revision, category and template flag.
 */
namespace VALRABEX.Common.Model
{
    public class DocumentInfo
    {
        public string id;
        public string name;
        public string revision;
        public string revisionId;
        public string category;
        public string subcategory;
        public bool is_template;
    }
}
