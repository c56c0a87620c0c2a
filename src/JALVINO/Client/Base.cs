/*
 * Declares the callback signature for requests pushed from the server, and a contract for invoking
 * a named interface method with JSON arguments and checking whether the server is online.
 */
using JALVINO.BCP;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace JALVINO.Client
{
    /// <summary>
    /// 请求处理句柄
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="request"></param>
    public delegate void BackwardRequestHandler(object sender, BackwardRequest request);
    /// <summary>
    /// 服务端类/接口容器
    /// </summary>
    public interface IClientServiceContainer
    {
        object GetServiceResult(string interfaceName, string methodName, params JToken[] pars);
        bool CheckServerOnline();
    }
}
