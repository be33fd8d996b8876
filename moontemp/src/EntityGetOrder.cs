/*
 * Runs the given SQL through the DB object and maps each row to an Order, returning the
 * List<Order> typed as Object.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Moon.Orm;

namespace moontemp {
    public class EntityGetOrder {
        #region BindList

        /// <summary>
        /// 根据条件获取表数据列表
        /// </summary>
        public static Object GetList(string sql,DB db) {

            List<Order> objs = new List<Order>();
            DbDataReader reader = db.GetDbDataReader(sql);
            try {
                while (reader.Read()) {
                    Order entity = new Order();
                    // Column 0 must hold the date and column 1 the flag; a NULL leaves the
                    // default, DateTime.MinValue or false.
                    if(!reader.IsDBNull(0)) {
                        entity.OrderDate = reader.GetDateTime(0); 
                    }
                    if(!reader.IsDBNull(1)) {
                        entity.Finished = reader.GetBoolean(1); 
                    }
                    objs.Add(entity);
                }
            } finally {
                // In finally so the reader closes even when a Get call throws.
                reader.Close();
            }
            return objs;
        }

        #endregion
    }
}
