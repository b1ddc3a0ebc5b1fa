using System.Collections.Generic;

namespace Reg
{
    /// <summary>
    /// 服务器返回结果: the licence server's reply, kept as it is in the registry.
    /// </summary>
    public class Result
    {
        public string Code { get; set; }

        public string Message { get; set; }

        public Dictionary<string, string> Data { get; set; }
    }
}
