/*
 * Error type for configuration problems; Assignment throws it when a cell cannot be converted to
 * its property's type.
 */
using System;


namespace SuperConfig
{
    /// <summary>
    /// 配置异常
    /// </summary>
    public class ConfigException : Exception
    {
        public ConfigException()
        {
        }

        public ConfigException(string msg) : base(msg)
        {
        }
    }
}
