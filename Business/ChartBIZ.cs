/*
 * Builds JSON strings for charts by pairing dictionary entries, fetched through _DicBIZ for a
 * dictionary type and filter, with rows from a SQL query run on _Callano_DbContext. Each result
 * row is mapped to a key object, and its name is compared with DICCODE. Rows or entries without a
 * match are dropped. Legend methods return one JSON array, while series methods join several
 * arrays with '#'. The shorter overloads only supply an empty filter or a null parameter table and
 * defer to a fuller overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using System.Collections;
using Fdb;
using Fdb.Common;
using Dornelor;

namespace Business
{
    /// <summary>
    /// 图表(统计)业务逻辑类
    /// </summary>
    public class ChartBIZ
    {
        /// <summary>
        /// Each ChartBIZ instance creates this context once. Every SQL-based method below reads its
        /// rows through it.
        /// </summary>
        public Callano_DbContext _Callano_DbContext = new Callano_DbContext("fyydbconn");
        /// <summary>
        /// Supplies dictionary entries. Every method passes the caller's type and filter to
        /// FetchDicList and uses DICCODE, DICNAME or PID from the result.
        /// </summary>
        public DicBIZ _DicBIZ = new DicBIZ();

        /// <summary>
        /// 生成图例
        /// </summary>
        /// <param name="dictypeCODE">字典类型</param>
        /// <returns>JSON字符串</returns>
        public string Create_Legend_JSON(string dictypeCODE)
        {
            return Create_Legend_JSON(dictypeCODE, string.Empty);
        }

        /// <summary>
        /// 生成指定的图例编码
        /// </summary>
        public string Create_Legend_Code_JSON(string dictypeCODE, string where)
        {
            var l = new List<string>();
            // No SQL is involved here, so the codes appear in the order FetchDicList returns them.
            var ls = _DicBIZ.FetchDicList(dictypeCODE, where);
            foreach (var item in ls)
            {
                l.Add(item.DICCODE);
            }

            return JsonHelper.SerializeObject(l);
        }
        /// <summary>
        /// 生成图例
        /// </summary>
        /// <param name="dictypeCODE">字典类型</param>
        /// <param name="where">(DiDicCode='{0}' or PID in (select PID from Dic where DiDicCode='{0}'))</param>
        /// <returns>JSON字符串</returns>
        public string Create_Legend_JSON(string dictypeCODE, string where)
        {
            var l = new List<string>();
            var ls = _DicBIZ.FetchDicList(dictypeCODE, where);
            foreach (var item in ls)
            {
                l.Add(item.DICNAME);
            }

            return JsonHelper.SerializeObject(l);
        }

        /// <summary>
        /// 根据sql生成TwoCode集合
        /// </summary>
        public string Create_Legend_TwoCode_JSON(string sql, string dictypeCODE, string where)
        {
            var l = new List<DicEX2>();
            // Each row becomes an IKey2. Its name is matched against DICCODE and its pname is
            // copied as the parent code.
            IList<IKey2> li = ModelConvertHelper<IKey2>.ConvertToModel(_Callano_DbContext.Object.FetchDataTable(sql)).ToList();
            IList<Dic> lm = _DicBIZ.FetchDicList(dictypeCODE, where);

            foreach (var item in li)
            {
                // Only the first dictionary entry with the same code is used, and rows with no
                // match are skipped, so the output follows SQL row order rather than dictionary
                // order.
                Dic p = lm.FirstOrDefault(d => d.DICCODE == item.name);
                if (p != null)
                {
                    var model = new DicEX2();
                    model.DICCODE = item.name;
                    model.PDICCODE = item.pname;
                    // PID is taken from the dictionary entry, not the SQL row, and converted with
                    // ToInt.
                    model.PID = p.PID.ToInt();
                    l.Add(model);
                }
            }

            return JsonHelper.SerializeObject(l);
        }

        /// <summary>
        /// 根据sql查询的结果生成图例
        /// </summary>
        /// <param name="sql">SQL语句。格式为：select code,name from table1 where...</param>
        /// <param name="dictypeCODE">字典类型</param>
        /// <returns>JSON字符串</returns>
        public string Create_Legend_JSON(string sql, string dictypeCODE, string where)
        {
            var l = new List<string>();

            IList<IKey> li = ModelConvertHelper<IKey>.ConvertToModel(_Callano_DbContext.Object.FetchDataTable(sql)).ToList();
            IList<Dic> lm = _DicBIZ.FetchDicList(dictypeCODE, where);

            foreach (var item in li)
            {
                // Names follow SQL row order, and a code returned by several rows adds its name
                // once per row.
                Dic p = lm.FirstOrDefault(d => d.DICCODE == item.name);
                if (p != null)
                {
                    l.Add(p.DICNAME);
                }
            }

            return JsonHelper.SerializeObject(l);
        }

        /// <summary>
        /// 生成chart表图所需的x/y数据结构
        /// </summary>
        /// <param name="sql">SQL语句。格式为：select code,name from table1 where...</param>
        /// <param name="dictypeCODE">字典类型</param>
        /// <returns>返回由#分隔的三段图形相关的JSON串</returns>
        public string Create_Series_Data_JSON(string sql, string dictypeCODE)
        {
            return Create_Series_Data_JSON(sql, dictypeCODE, string.Empty);
        }

        /// <summary>
        /// 生成chart表图所需的x/y数据结构
        /// </summary>
        /// <param name="sql">SQL语句。格式为：select code,name from table1 where...</param>
        /// <param name="dictypeCODE">字典类型</param>
        /// <param name="where">(DiDicCode='{0}' or PID in (select PID from Dic where DiDicCode='{0}'))</param>
        /// <param name="paramlist">参数表</param>
        /// <returns>返回由#分隔的三段图形相关的JSON串</returns>
        public string Create_Series_Data_JSON(string sql, string dictypeCODE, string where, NHashtable paramlist)
        {
            var bl = new List<CKey>(); //只有当前sql有值（xy轴有对应）的集合
            var bl4 = new List<CKey>(); //y轴值数组

            IList<IKey> li = ModelConvertHelper<IKey>.ConvertToModel(_Callano_DbContext.Object.FetchDataTable(sql, paramlist)).ToList();

            // Loops over the dictionary rather than the SQL rows. Only entries with a matching row
            // are added to bl, so an entry with no data never reaches the chart even though its
            // value is set to null.
            foreach (Dic dic in _DicBIZ.FetchDicList(dictypeCODE, where))
            {
                IKey p = li.Where(k => k.name == dic.DICCODE).FirstOrDefault();
                var m = new CKey();
                m.name = dic.DICNAME;
                m.obj = dic.DICCODE;
                if (p == null)
                {
                    m.value = null;
                }
                else
                {
                    if (dictypeCODE == "SZ")
                    {
                        // For type SZ the raw value is divided by 100 and shown with two decimals,
                        // so 12345 becomes "123.45". Other types keep the integer text.
                        m.value = (p.value / 100.0).ToString("F2");
                    }
                    else
                    {
                        m.value = p.value.ToString();
                    }
                    bl.Add(m);
                }
            }

            // Values are stored as strings, so they are parsed back to decimal to sort largest
            // first. OrderByDescending is stable, so equal values keep dictionary order.
            bl = bl.OrderByDescending(p => Convert.ToDecimal(p.value)).ToList();

            // With more than four entries, the top four are kept and the rest collapse into one
            // entry. For example, values 50, 40, 30, 20, 10 and 5 give four bars plus "其他2类" with
            // value 15, and its obj is the last two codes joined as "A|B".
            if (bl.Count > 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    bl4.Add(bl[i]);
                }

                var bm = new CKey();
                bm.name = "其他" + (bl.Count - 4) + "类";

                for (int i = 4; i < bl.Count; i++)
                {
                    // The separator is added only once obj already holds a code, so obj never
                    // starts with '|'.
                    if (!string.IsNullOrEmpty(bm.obj))
                    {
                        bm.obj += "|";
                    }
                    bm.obj += bl[i].obj;
                }


                decimal otherTotal = 0;
                for (int i = 4; i < bl.Count; i++)
                {
                    otherTotal += Convert.ToDecimal(bl[i].value);
                }

                // The total is formatted like the member values: two decimals for SZ and whole
                // numbers otherwise.
                if (dictypeCODE == "SZ")
                {
                    bm.value = otherTotal.ToString("F2");
                }
                else
                {
                    bm.value = otherTotal.ToString("F0");
                }

                bl4.Add(bm);
            }
            else
            {
                // Four or fewer entries pass through unsorted into groups, and an empty bl gives
                // three empty arrays.
                bl4 = bl;
            }

            var codes = new List<string>();
            foreach (CKey model in bl4)
            {
                codes.Add(model.obj);
            }

            var names = new List<string>();
            foreach (CKey model in bl4)
            {
                names.Add(model.name);
            }

            // The three parts are index-aligned: codes, display names, then the full CKey objects
            // with name, obj and value, joined with '#'.
            string codesJson = JsonHelper.SerializeObjectWithNull(codes);
            string namesJson = JsonHelper.SerializeObjectWithNull(names);
            string jsonData = JsonHelper.SerializeObjectWithNull(bl4);
            return codesJson + "#" + namesJson + "#" + jsonData;
        }

        /// <summary>
        /// 生成chart表图所需的x/y数据结构
        /// </summary>
        /// <param name="sql">SQL语句。格式为：select code,name from table1 where...</param>
        /// <param name="dictypeCODE">字典类型</param>
        /// <param name="where">(DiDicCode='{0}' or PID in (select PID from Dic where DiDicCode='{0}'))</param>
        /// <returns>返回由#分隔的三段图形相关的JSON串</returns>
        public string Create_Series_Data_JSON(string sql, string dictypeCODE, string where)
        {
            return Create_Series_Data_JSON(sql, dictypeCODE, where, null);
        }

        public string Create_zSeries_Data_JSON(string sql, string dictypeCODE)
        {
            return Create_zSeries_Data_JSON(sql, dictypeCODE, string.Empty);
        }

        public string Create_zSeries_Data_JSON(string sql, string dictypeCODE, string where)
        {
            // These lists are filled together, so index i of each list describes the same matched
            // SQL row.
            var lo = new List<string>();
            var ln = new List<string>();
            var ly = new List<int>();

            IList<IKey> li = ModelConvertHelper<IKey>.ConvertToModel(_Callano_DbContext.Object.FetchDataTable(sql)).ToList();
            IList<Dic> lm = _DicBIZ.FetchDicList(dictypeCODE, where);
            foreach (var item in li)
            {
                // Matching works as in the legend methods, but no SZ scaling or grouping of extra
                // entries is applied here.
                Dic p = lm.FirstOrDefault(d => d.DICCODE == item.name);
                if (p != null)
                {
                    lo.Add(p.DICCODE);
                    ln.Add(p.DICNAME);
                    ly.Add(item.value);
                }
            }

            string codejson = JsonHelper.SerializeObject(lo);
            string namejson = JsonHelper.SerializeObject(ln);
            string valuejson = JsonHelper.SerializeObject(ly);

            // Type SJ returns only the values array, without the codes and names or any '#'
            // separators.
            if (dictypeCODE == "SJ")
            {
                return valuejson;
            }
            else
            {
                return codejson + "#" + namejson + "#" + valuejson;
            }
        }
    }
}
