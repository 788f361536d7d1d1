/*
 * Maps skill-tree configs to levels and skills. FindSkill turns a container's position in the tree
 * into its level index and cost row. GetSkill picks the container's active and passive skill for a
 * given level.
 */
using System;
using System.Linq;
using SuperConfig;

namespace LegendWarProConfigCenter
{
    /// <summary>
    /// 技能树相关配置扩展
    /// </summary>
    public static partial class ConfigExtend
    {
        /// <summary>
        /// 查找当前技能树对应的技能的位置，并且丢出购入或升级一次所需要的材料
        /// </summary>
        /// <param name="st"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public static int FindSkill(this c_SkillTree st, c_SkillContainer container, out int[] cost)
        {
            // Returns -1 with a null cost when the container is not in this tree; otherwise it
            // returns the cost row at the same index, copied to an array.
            int lv = st.skills.FindIndex(s => s == container);

            if (lv < 0)
            {
                cost = null;
            }
            else
            {
                cost = st.cost[lv].ToArray();
            }
            return lv;
        }

        /// <summary>
        /// 获取当前等级对应的技能组合
        /// </summary>
        /// <param name="con"></param>
        /// <param name="activeSkill"></param>
        /// <param name="passiveSkill"></param>
        public static void GetSkill(this c_SkillContainer con, out c_ActiveSkill activeSkill, out c_PassiveSkill passiveSkill, int lv = 1)
        {
            activeSkill = null;
            passiveSkill = null;

            // lv counts from 1, and a level past the end of the list falls back to the last skill:
            // with 2 skills, lv 3 gives the second. A null list leaves that output null.
            if (con.active_skills != null)
            {
                if (lv - 1 >= con.active_skills.Count)
                {
                    activeSkill = con.active_skills.Last();
                }
                else
                {
                    activeSkill = con.active_skills[lv - 1];
                }
            }


            if (con.passive_skills != null)
            {
                if (lv - 1 >= con.passive_skills.Count)
                {
                    passiveSkill = con.passive_skills.Last();
                }
                else
                {
                    passiveSkill = con.passive_skills[lv - 1];
                }
            }
        }
    }
}
