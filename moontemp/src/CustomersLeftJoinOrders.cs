/*
 * Turns the rows of a SQL query into order records. GetList runs the query through the given db
 * and reads each row's columns 0 to 5 by position into a new CustomersLeftJoinOrders, then returns
 * the filled list. The SELECT must return OrderID, CustomerID, OrderDate, SumMoney, Comment and
 * Finished in that order.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace moontemp
{
    public class CustomersLeftJoinOrders
    {
        private int _OrderID;

        public int OrderID
        {
            get { return _OrderID; }
            set { _OrderID = value; }
        }
        private int _CustomerID;

        public int CustomerID
        {
            get { return _CustomerID; }
            set { _CustomerID = value; }
        }
        private DateTime _OrderDate;

        public DateTime OrderDate
        {
            get { return _OrderDate; }
            set { _OrderDate = value; }
        }
        private decimal _SumMoney;

        public decimal SumMoney
        {
            get { return _SumMoney; }
            set { _SumMoney = value; }
        }
        private string _Comment;

        public string Comment
        {
            get { return _Comment; }
            set { _Comment = value; }
        }
        private bool _Finished;

        public bool Finished
        {
            get { return _Finished; }
            set { _Finished = value; }
        }

    }
    public class EntityGetCustomersLeftJoinOrders
    {
        /// <summary>
        /// The list is returned typed as object, so callers must cast it back to
        /// List&lt;CustomersLeftJoinOrders&gt;. A query that returns no rows gives an empty list.
        /// </summary>
        public static object GetList(string sql, Moon.Orm.DB db)
        {
            List<CustomersLeftJoinOrders> list = new List<CustomersLeftJoinOrders>();
            System.Data.Common.DbDataReader reader = db.GetDbDataReader(sql);
            try
            {
                while (reader.Read())
                {
                    CustomersLeftJoinOrders entity = new CustomersLeftJoinOrders();
                    // A NULL column is skipped, so its property keeps its default value. For
                    // example, a NULL OrderID reads as 0, which looks the same as a stored 0.
                    if (!reader.IsDBNull(0))
                    {
                        entity.OrderID = reader.GetInt32(0);
                    }
                    if (!reader.IsDBNull(1))
                    {
                        entity.CustomerID = reader.GetInt32(1);
                    }
                    if (!reader.IsDBNull(2))
                    {
                        entity.OrderDate = reader.GetDateTime(2);
                    }
                    if (!reader.IsDBNull(3))
                    {
                        entity.SumMoney = reader.GetDecimal(3);
                    }
                    if (!reader.IsDBNull(4))
                    {
                        entity.Comment = reader.GetString(4);
                    }
                    if (!reader.IsDBNull(5))
                    {
                        entity.Finished = reader.GetBoolean(5);
                    }
                    // End Getting Field
                    list.Add(entity);
                }
            }
            finally
            {
                // Closing in finally frees the reader even when a typed getter throws on a column
                // of the wrong type. The exception still propagates, and the partly filled list is
                // discarded.
                reader.Close();
            }
            return list;
        }
    }
}
