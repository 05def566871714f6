/*
 * Collects SQL statements as strings and drops null or empty ones. The Sql property exposes them
 * as one SQL text. Both + operators change the left list in place and return it.
 */
using System.Collections.Generic;
namespace BelsaVo
{
    public class SqlAdapterListS : SqlSelecter
    {
        public static SqlAdapterListS operator +(SqlAdapterListS me, string sql)
        {
            if (sql != null) me.Add(sql);
            return me;
        }
        public static SqlAdapterListS operator +(SqlAdapterListS me, SqlAdapterListS sal)
        {
            // The other list's items are copied directly, without going through the empty-string
            // filter in Add, and sal itself is not changed.
            sal.Items.ForEach(me.Items.Add);
            return me;
        }
        public int Count { get { return Items.Count; } }
        public void Clear() { Items.Clear(); }
        List<string> Items = new List<string>();
        private void Add(string sa)
        {
            if (!string.IsNullOrEmpty(sa))
                Items.Add(sa);
        }
        public bool IsEmpty { get { return Items.Count == 0; } }
        public SqlAdapterListS(params string[] sqlList)
        {
            sqlList.ForEach(Add);
        }
        /// <summary>
        /// No statements gives null and one statement is returned as is. With two or more, reading
        /// Sql also sets UseTransaction to true and joins the statements with JoinCR, so a simple
        /// read has a side effect.
        /// </summary>
        public override string Sql
        {
            get
            {
                if (Items.Count == 0) return null;
                else if (Items.Count == 1) return Items[0];
                else { UseTransaction = true; return Items.JoinCR(); }
            }
        }
    }
}
