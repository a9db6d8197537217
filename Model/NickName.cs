/*
 * Picks a random display name from a fixed pool of forty strings: four initializer groups of
 * eight, plus eight appended afterwards. Fetch rebuilds the list on every call and then draws one
 * index from the single shared Random.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Model
{
    public class NickName
    {
        //共用一个随机数生成器：同一时刻的多次调用不会得到同样的种子
        private static readonly Random ran = new Random();

        public static string Fetch()
        {
            List<string> list = new List<string>
            {
                // 温柔取向（低冲突，安抚型）
                "晚风记录员", "星夜记事本", "温柔拾光者", "日常小美好",
                "岁月撰稿人", "时光拾荒者", "心事收藏家", "生活慢行者",

                // 成长取向（正向鼓励，内心共鸣）
                "向上生长中", "每日精进者", "坚持打卡人", "理想践行家",
                "自律探索者", "稳步向前走", "未来规划师", "蜕变进行时",

                // 经济管理取向（沉浸记账感）
                "小金库管家", "理性消费家", "收支规划员", "攒钱小达人",
                "财富管理员", "生活精打师", "理财新手君", "日常记账人",

                // 简约普通取向（兜底安心）
                "文字归档者", "日常整理官", "思绪记录师", "生活归档员",
                "时光撰稿者", "点滴收集家", "日常备忘录", "人生记事本"
            };

            // These extend the pool after the initializer, and any entry added here or above
            // becomes one more equally likely choice.
            list.Add("纸间流年");
            list.Add("墨色日常");
            list.Add("方寸笔记");
            list.Add("生活序章");
            list.Add("岁月手札");
            list.Add("烟火记录册");
            list.Add("平凡纪事");
            list.Add("日常随笔");

            int index;
            // Locking on the shared instance serializes calls to Next across threads, because
            // Random's internal state is not safe to update concurrently.
            lock (ran)
            {
                // Next(n) returns a value from 0 to n-1, so with forty entries the index falls in
                // 0..39 and can never run past the list.
                index = ran.Next(list.Count);
            }
               return list[index];
           
        }
       
    }
}
