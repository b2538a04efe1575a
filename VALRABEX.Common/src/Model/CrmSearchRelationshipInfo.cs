/*
 * Relationship record; relName defaults to empty and relSingle to true.
 */
namespace VALRABEX.Common.Model
{
    public class CrmSearchRelationshipInfo
    {
        public  string relModule;
        public string relName="";
        public bool relSingle=true;
    }
}
