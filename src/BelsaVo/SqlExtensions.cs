/*
 * Detects SqlClient timeouts, which report error number -2 on the first error.
 */
using System.Data.SqlClient;

namespace BelsaVo {
    /// <summary>
    /// SQL 操作辅助方法
    /// </summary>
    public static class SqlEx {
        public static bool IsTimeout(this SqlException ex) {
            return ex.Errors[0].Number == -2;
        }
    }
}
