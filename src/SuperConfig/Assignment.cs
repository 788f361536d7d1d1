/*
 * Fills config properties from JSON cells by reflection. Assign works out a property's element
 * type and list depth. ConvertData turns single cells into primitives, enums or references to
 * other config rows. ConvertList builds nested lists whose shape comes from the property type.
 * Conversion errors surface as ConfigException naming the value, the type and the property.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using LitJson;

namespace SuperConfig
{
    /// <summary>
    /// 数据相关赋值，用于将配置噢表数据类型转换相应的类型，并将数据赋值到相应属性上，必须贴在属性上。
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Assignment : Attribute
    {
        /// <summary>
        /// 属性赋值方法
        /// </summary>
        /// <param name="pi"></param>
        /// <param name="db"></param>
        /// <param name="data"></param>
        public void Assign(PropertyInfo pi, ConfigDataBase db, JsonData data)
        {
            // A property with no generic arguments is read as a single cell.
            if (pi.PropertyType.GenericTypeArguments == null || pi.PropertyType.GenericTypeArguments.Length == 0)
            {
                pi.SetValue(db, ConvertData(pi.PropertyType, data, pi), null);
            }
            else
            {
                #region 找出原属性类型

                // Only the first generic argument is followed at each level, e.g. List<List<int>>
                // gives baseType int and dep 2.
                Type baseType = pi.PropertyType;
                int dep = 0;
                while (baseType.GenericTypeArguments != null && baseType.GenericTypeArguments.Length != 0)
                {
                    baseType = baseType.GenericTypeArguments[0];
                    dep++;
                }

                #endregion

                //递归转换
                pi.SetValue(db, ConvertList(baseType, data, pi, dep), null);
            }
        }

        /// <summary>
        /// 转换String为Bool
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static bool ConvertBool(string value)
        {
            // After trimming and lower-casing, only "false", "0" and empty text read as false; any
            // other text, such as "no", reads as true.
            string item = value.Trim().ToLower();
            if (item == "false" || item == "0" || item == "")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 转换Data
        /// </summary>
        /// <returns></returns>
        private static dynamic ConvertData(Type baseType, JsonData data, PropertyInfo pi)
        {
            // Dispatch is by the lower-cased CLR type name, so "single" means float. An empty or
            // missing cell gives the type's default value, and for a string that default is null.
            string typeName = baseType.Name.ToLower();
            try
            {
                switch (typeName)
                {
                    case "string":
                        return data == null || string.IsNullOrEmpty(data.ToString()) ? null : data.ToString();
                    case "single":
                        // Floating types parse through Number with the invariant culture, so "1.5"
                        // reads the same on any machine; integer types call Parse without a
                        // culture argument.
                        return data == null || string.IsNullOrEmpty(data.ToString())
                            ? 0
                            : float.Parse(Number(data), CultureInfo.InvariantCulture);
                    case "int32":
                        return data == null || string.IsNullOrEmpty(data.ToString()) ? 0 : int.Parse(data.ToString());
                    case "uint64":
                        return data == null || string.IsNullOrEmpty(data.ToString())
                            ? 0
                            : ulong.Parse(data.ToString());
                    case "boolean":
                        return data != null && !string.IsNullOrEmpty(data.ToString()) && ConvertBool(data.ToString());
                    case "double":
                        return data == null || string.IsNullOrEmpty(data.ToString()) ? 0 : double.Parse(Number(data), CultureInfo.InvariantCulture);
                    case "int64":
                        return data == null || string.IsNullOrEmpty(data.ToString()) ? 0 : long.Parse(data.ToString());
                    case "int16":
                        return (data == null || string.IsNullOrEmpty(data.ToString()))
                            ? (short) 0
                            : short.Parse(data.ToString());
                    case "char":
                        return data == null || string.IsNullOrEmpty(data.ToString())
                            ? '\0'
                            : char.Parse(data.ToString());
                    case "uint32":
                        return data == null || string.IsNullOrEmpty(data.ToString())
                            ? 0
                            : uint.Parse(data.ToString());
                    case "byte":
                        return (data == null || string.IsNullOrEmpty(data.ToString()))
                            ? (byte) 0
                            : byte.Parse(data.ToString());
                    case "decimal":
                        return data == null || string.IsNullOrEmpty(data.ToString())
                            ? decimal.Zero
                            : decimal.Parse(Number(data), CultureInfo.InvariantCulture);
                    // Enums are handled first. Any other type is treated as a config row: its base
                    // class's static Get(string) is invoked with the cell text as key, so a key
                    // with no loaded row ends in ConfigException.
                    default:
                        //处理枚举
                        if (baseType.IsEnum)
                        {
                            if (data == null || string.IsNullOrEmpty(data.ToString()))
                            {
                                // An empty enum cell gives 0 for a Flags enum; otherwise it gives
                                // the first public static field that GetFields returns.
                                if (Attribute.IsDefined(baseType, typeof(FlagsAttribute)))
                                {
                                    return Enum.ToObject(baseType, 0);
                                }
                                else
                                {
                                    return baseType.GetFields(BindingFlags.Static | BindingFlags.Public)[0].GetValue(pi);
                                }
                            }
                            else
                            {
                                int intId;
                                // A cell of digits is taken as the enum's numeric value; any other
                                // text is parsed as a member name.
                                if (int.TryParse(data.ToString(), out intId))
                                {
                                    return Enum.ToObject(baseType, intId);
                                }
                                else
                                {
                                    return Enum.Parse(baseType, data.ToString());
                                }
                            }
                        }
                        else
                        {
                            //处理具体
                            return data != null && !string.IsNullOrEmpty(data.ToString())
                                ? (baseType.BaseType.GetMethod("Get", new Type[] {typeof (string)})
                                    .Invoke(pi, new string[] {(data.ToString())}))
                                : null;
                        }
                }
            }
            catch (Exception)
            {
                // Every failure inside the switch is rethrown as ConfigException carrying the raw
                // value, the type name, the class and the property, including a missing key from
                // the row lookup.
                throw new ConfigException(string.Format("数据转换出错：将<{0}>转换为类型<{1}>,@{2}→{3}  \r\n", data, typeName,
                    pi.ReflectedType, pi.Name));
            }
        }

        /// <summary>
        /// A number cell's text in the invariant form: a JSON number as the table writes it, a text
        /// cell as it is.
        /// </summary>
        private static string Number(JsonData data)
        {
            // ToJson keeps a number's JSON text so that it can be parsed with the invariant
            // culture.
            return data.IsString ? data.ToString() : data.ToJson();
        }

        /// <summary>
        /// 转换List或者多维List
        /// </summary>
        /// <param name="dep">the list depth the property's type gives at this level</param>
        /// <returns></returns>
        private static dynamic ConvertList(Type baseType, JsonData datas, PropertyInfo pi, int dep)
        {
            if (datas == null)
            {
                // A missing cell leaves the list property null, not empty.
                return null;
            }
            // A cell that is no list at all gives null.
            if (GetDep(datas) <= 0)
            {
                return null;
            }
            // The list shape follows dep from the property type, not the depth found in the cell;
            // GetDep only rules out cells that are no list, e.g. "[[1,2],[3]]" counts 2 and a
            // plain 5 counts 0.
            dynamic temp = Activator.CreateInstance(CreateType(baseType, dep));
            if (dep <= 1)
            {
                // At the innermost level each element is a single cell; above it, each element is
                // converted as a list one level shallower.
                foreach (JsonData data in datas)
                {
                    temp.Add(ConvertData(baseType, data, pi));
                }
            }
            else
            {
                foreach (JsonData data in datas)
                {
                    temp.Add(ConvertList(baseType, data, pi, dep - 1));
                }
            }
            return temp;
        }

        /// <summary>
        /// 创建泛型类型
        /// </summary>
        /// <param name="baseType"></param>
        /// <param name="dep"></param>
        /// <returns></returns>
        private static Type CreateType(Type baseType, int dep)
        {
            Type type = baseType;
            for (int i = 0; i < dep; i++)
            {
                // Wraps baseType in List<> dep times, e.g. int with dep 2 gives List<List<int>>.
                type = Type.GetType("System.Collections.Generic.List`1").MakeGenericType(new Type[] {type});
            }
            return type;
        }

        /// <summary>
        /// 获取列表的维度
        /// </summary>
        private static int GetDep(JsonData jd)
        {
            string s = jd.ToJson();
            int dep = 0;
            // Counting stops at the first ']', so only the leading nesting is measured.
            foreach (char t in s)
            {
                if (t == '[')
                {
                    dep += 1;
                }
                else if (t == ']')
                {
                    break;
                }
            }
            return dep;
        }
    }
}
