/*
 * Builds unit data from configs. It makes a random display name in the current language and
 * starting Property values from parallel property and value lists. Enemy values are scaled by the
 * template for the requested level.
 */
using System;
using System.Linq;
using UnityEngine;
using SuperConfig;

namespace LegendWarProConfigCenter
{
    public static partial class ConfigExtend
    {

        /// <summary>
        /// 随机几个名字和姓氏
        /// </summary>
        /// <param name="pu"></param>
        /// <returns></returns>
        public static string RandomName(this c_PlayerUnit pu)
        {
            // The name and surname are picked independently from all loaded entries; any language
            // other than Chinese uses the English text.
            c_Name name = SuperTool.RandomElement(ConfigDataBase<c_Name>.All);
            c_Surname sName = SuperTool.RandomElement(ConfigDataBase<c_Surname>.All);
            switch (GameManager.Instance.languageType)
            {
                case LanguageType.Chinese:
                    return name.chn + sName.chn;
                case LanguageType.English:
                    return name.eng + sName.eng;
                default:
                    return name.eng + sName.eng;
            }
        }


        /// <summary>
        /// PlayerUnit初始属性生成
        /// </summary>
        /// <param name="pu"></param>
        /// <returns></returns>
        public static Property InitProperty(this c_PlayerUnit pu)
        {
            Property tmp = new Property();
            for (int i = 0; i < pu.init_property.Count; i++)
            {
                // init_property and init_value are parallel lists; any property for which
                // Property.IsCurrentPro holds aborts the whole build with ArgumentException.
                if (Property.IsCurrentPro(pu.init_property[i]))
                {
                    throw new ArgumentException("初始化属性不能有Current属性");
                }
                tmp[pu.init_property[i]] = pu.init_value[i];
            }
            return tmp;
        }

        /// <summary>
        /// EnimeUnit初始属性生成
        /// </summary>
        /// <returns></returns>
        public static Property InitProperty(this c_EnemyUnit eu, int lv = 1)
        {
            Property tmp = new Property();
            // A template with the requested level must exist, and its value list is matched by
            // position to init_property, e.g. a base of 10 times a template value of 1.5 gives 15.
            c_EnemyPropertyTemplate ept = ConfigDataBase<c_EnemyPropertyTemplate>.Find(p => p.lv == lv);
            for (int i = 0; i < eu.init_property.Count; i++)
            {
                if (Property.IsCurrentPro(eu.init_property[i]))
                {
                    throw new ArgumentException("初始化属性不能有Current属性");
                }
                tmp[eu.init_property[i]] = eu.init_value[i] * ept.value[i];
            }
            return tmp;
        }
    }
}
