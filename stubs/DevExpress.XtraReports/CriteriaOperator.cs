// Stand-in for DevExpress.Data.Filtering.CriteriaOperator (DevExpress is not served by any registry).
// A criteria is kept as its text, which is in the syntax of DataTable.Select / DataView.RowFilter
// for the forms the project writes ("idEmployee In ('a', 'b')").
namespace DevExpress.Data.Filtering
{
    public class CriteriaOperator
    {
        private readonly string criteria;

        private CriteriaOperator(string criteria)
        {
            this.criteria = criteria;
        }

        public static CriteriaOperator Parse(string criteria, params object[] parameters)
        {
            return new CriteriaOperator(criteria);
        }

        public override string ToString()
        {
            return criteria;
        }
    }
}
