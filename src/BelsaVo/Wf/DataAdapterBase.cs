/*
 * Gives derived adapters their owning page and runs a SqlAdapterU through that page's AsyncSql as
 * a non-query.
 */
using System.Threading.Tasks;

namespace BelsaVo.Wf
{
    public abstract class DataAdapterBase
    {
        public PageMng Page { get; private set; }
        protected AsyncSql Asql { get { return Page.Asql; } }
        protected DataAdapterBase(PageMng page)
        {
            this.Page = page;
        }
        public async Task Run(SqlAdapterU sa)
        {
            await Asql.RunNonQuery(sa, false);
        }
    }
}
