/*
 * Supplies the MES process table. It seeds six default processes the first time it is read while
 * empty, then returns every row ordered by code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LA_05_00_PublicPara.Model;

namespace LogFactory.DAO
{
    /// <summary>
    /// MES工序表：调度工序代码、工序名称与MES工序(Operation)的对应；表为空时写入默认工序
    /// </summary>
    public class MesProcessDAO
    {
        /// <summary>
        /// Each row is Code, Name, Mode, Operation, ParseMode, matching the insert column order.
        /// </summary>
        private static readonly object[][] mDefaults =
        {
            new object[] { 20, "化成", MesProcessMode.正常流程, "FORMATION", MesParseMode.AG },
            new object[] { 21, "化成复测", MesProcessMode.正常流程, "FORMATION_RETEST", MesParseMode.AG },
            new object[] { 30, "分容", MesProcessMode.正常流程, "GRADING", MesParseMode.DG },
            new object[] { 31, "分容复测", MesProcessMode.正常流程, "GRADING_RETEST", MesParseMode.DG },
            new object[] { 32, "OCV1", MesProcessMode.正常流程, "OCV1", MesParseMode.AG },
            new object[] { 34, "OCV2", MesProcessMode.正常流程, "OCV2", MesParseMode.AG },
        };

        public List<MesProcess> GetMesProcesses()
        {
            // Seeding happens only when the table has no rows at all, so once any row exists,
            // missing defaults are not added back.
            if (Convert.ToInt32(LogDb.Query("select count(*) from MesProcess").Rows[0][0]) == 0)
            {
                foreach (object[] p in mDefaults)
                {
                    // Enums are cast to int here because LogDb would otherwise bind them as names,
                    // which the Convert.ToInt32 reads below could not parse.
                    LogDb.Execute("insert into MesProcess (Code, Name, Mode, Operation, ParseMode) values (@p0, @p1, @p2, @p3, @p4)",
                        p[0], p[1], (int)(MesProcessMode)p[2], p[3], (int)(MesParseMode)p[4]);
                }
            }
            List<MesProcess> list = new List<MesProcess>();
            foreach (DataRow r in LogDb.Query("select Code, Name, Mode, Operation, ParseMode from MesProcess order by Code").Rows)
            {
                list.Add(new MesProcess
                {
                    Code = Convert.ToInt32(r[0]),
                    Name = r[1].ToString(),
                    Mode = (MesProcessMode)Convert.ToInt32(r[2]),
                    Operation = r[3].ToString(),
                    ParseMode = (MesParseMode)Convert.ToInt32(r[4])
                });
            }
            return list;
        }
    }
}
