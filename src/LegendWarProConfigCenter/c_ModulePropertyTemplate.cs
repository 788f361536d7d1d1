/*
 * Level-keyed table of values per game property, filled from config through the Assignment
 * attribute. Both GetValue methods look up the row for a level, falling back to the last row. They
 * read values by matching positions in the parallel property and value lists.
 */
using System.Collections.Generic;
using SuperConfig;

namespace LegendWarProConfigCenter
{
    [System.Serializable]
    public sealed class c_ModulePropertyTemplate : ConfigDataBase<c_ModulePropertyTemplate>
    {
        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="id"></param>
        /// <param name="key"></param>
        private c_ModulePropertyTemplate(int id, string key) : base(id, key)
        {
            // Init registers the row in the shared list and in the id and key dictionaries; a
            // duplicate id or key makes Dictionary.Add throw.
            Init(this);
        }

        /// <summary>
        /// 获取模块属性表对应各个属性的指数，没有的填0
        /// </summary>
        /// <returns></returns>
        public static List<float> GetValue(int lv, List<e_GameProperty> pros)
        {
            c_ModulePropertyTemplate template = Find(p => p.lv == lv);
            if (template == null)
            {
                template = Last;
            }
            List<float> rst = new List<float>();
            for (int i = 0; i < pros.Count; i++)
            {
                // Result positions follow pros, and properties absent from the row give 0, e.g.
                // pros [A, B] with only B in the row give [0, B's value].
                int index = template.property.FindIndex(f => f == pros[i]);
                if (index < 0)
                {
                    rst.Add(0);
                }
                else
                {
                    rst.Add(template.value[index]);
                }
            }
            return rst;
        }

        /// <summary>
        /// 获取模块属性表对应单个属性的指数
        /// </summary>
        /// <param name="pro"></param>
        /// <returns></returns>
        public static float GetValue(int lv, e_GameProperty pro)
        {
            c_ModulePropertyTemplate template = Find(p => p.lv == lv);
            if (template == null)
            {
                template = Last;
            }
            // Unlike the list version, a missing property throws NullReferenceException here.
            var index = template.property.FindIndex(f => f == pro);
            if (index < 0)
            {
                throw new System.NullReferenceException();
            }
            return template.value[index];
        }

        [SuperConfig.Assignment]
        public int lv { get; private set; }
        [SuperConfig.Assignment]
        public List<e_GameProperty> property { get; private set; }
        [SuperConfig.Assignment]
        public List<float> value { get; private set; }
    }
}
