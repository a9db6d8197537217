// 替身（stand-in）：IIS。在 IIS 中，扩展名以外的 REST 路径（/api/...、/sso）交给 HTTP 模块 PathInterceptor，
// *.html 交给 URLRewiter；PRO 控制台服务器不会这样转发。这里只做 IIS 的这一份事：
// 与 MyServer 一样在构建好的 business/ 目录上创建 webhosting.HostObject，把命令行给出的一个请求交给它，
// 打印状态、响应头和响应体。不是 IIS 的重写，不监听端口。
// 用法（在 out/ 目录下）：MONO_IOMAP=all mono IisHost.exe <路径> [查询串] [请求体] [cookie]
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Hosting;
using webhosting;

namespace IisHost
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("用法：IisHost.exe <路径> [查询串] [请求体] [cookie]");
                return 1;
            }
            var hostObject = (HostObject)ApplicationHost.CreateApplicationHost(typeof(HostObject), "/", Environment.CurrentDirectory + "\\business");
            string body = args.Length > 2 ? args[2] : string.Empty;
            string contentType = body.TrimStart().StartsWith("{") ? "application/json" : "application/x-www-form-urlencoded";
            string statusCode = string.Empty, output = string.Empty;
            var headers = new List<KeyValue>();
            byte[] responseBytes = new byte[0];
            hostObject.ProcessRequest(args[0].TrimStart('/'), args.Length > 1 ? args[1] : string.Empty, body, args.Length > 3 ? args[3] : string.Empty,
                contentType, Encoding.UTF8.GetBytes(body), ref statusCode, ref output, ref headers, ref responseBytes);
            Console.WriteLine(statusCode);
            foreach (KeyValue header in headers)
            {
                Console.WriteLine(header.Key + ": " + header.Value);
            }
            Console.WriteLine();
            Console.WriteLine(responseBytes.Length > 0 ? Encoding.UTF8.GetString(responseBytes) : output);
            return 0;
        }
    }
}
