// SuperConfigCrater 生成 
using SuperConfig;
/// <summary>
/// Chooses which stored text c_Language.ToString returns; each of these two values has its own text
/// property.
/// </summary>
public enum LanguageType
{ 
	Chinese,
	English,
}

namespace LegendWarProConfigCenter
{
    [System.Serializable]
    public sealed class c_Language : ConfigDataBase<c_Language>
    {
        //当前语言
        public static LanguageType languageType = LanguageType.Chinese;

        //静态工具函数

        //我的常用的快捷方式
        public static string _(string k)
        {
            // Returns the current-language text when k exists as a key, else k unchanged, so a
            // missing key shows as itself.
            if (Contains(k))
                return Get(k).ToString();

            return k;
        }

        //重载语句
        public override string ToString()
        {
            switch (languageType)
            {
                case LanguageType.Chinese:
                    
                    // Turns the two-character sequences backslash-r and backslash-n in the stored
                    // text into real control characters, so "A\nB" prints as two lines.
                    return chinese.Replace(@"\r", "\r").Replace(@"\n", "\n");
                    
                case LanguageType.English:
                    
                    return english.Replace(@"\r", "\r").Replace(@"\n", "\n");

                default:

                    return key;
                    
            }
        }

        private c_Language(int id, string key) : base(id, key)
        {
            Init(this);
        }

        [Assignment]
        public string chinese { get; private set; }

        [Assignment]
        public string english { get; private set; }

    }

}
