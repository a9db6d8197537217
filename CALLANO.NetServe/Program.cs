using System;
using System.Diagnostics;
using System.Configuration;
using System.Threading;
using System.IO;

namespace velrario
{
    class Program
    {
        /// <summary>
        /// Requests initial ownership of the named mutex. If another process already holds the
        /// name, the WaitOne at startup fails at once.
        /// </summary>
        private static Mutex mutex = new Mutex(true, "{8F0AC990-172F-4557-BE92-DECAD5FB1856}");
        private static string localUrl = string.Empty;
        private static FileStream instanceLock;
        static void Main(string[] args)
        {
            var appCode = ConfigurationManager.AppSettings["appcode"];
            var siteUrl = ConfigurationManager.AppSettings["siteurl"];
            if (string.IsNullOrEmpty(appCode))
            {
                Console.WriteLine("未定义应用标识");
            }
            else
            {
                // Lower-casing keeps the console title and the lock file name the same whatever
                // casing the config uses.
                appCode = appCode.ToLower();
                if (string.IsNullOrEmpty(siteUrl))
                {
                    siteUrl = "https://www.product-site.example";
                }
                // Both guards must succeed. The named mutex covers Windows, and the file lock
                // covers runtimes where the mutex is per process. LockInstance only runs once the
                // mutex is held.
                if (mutex.WaitOne(TimeSpan.Zero, true) && LockInstance(appCode))
                {
                    try
                    {
                        Console.Title = appCode.ToUpper();
                        var httpServe = new MyServer(appCode, "/", Environment.CurrentDirectory + "\\business");
                        while (true)
                        {

                            var input = Console.ReadLine();
                            // Without the infinite sleep, a null read would drop to the default
                            // branch and the loop would spin on repeated null reads.
                            if (input == null)
                            {
                                //没有控制台输入（标准输入已关闭）时不再读命令，服务照常运行
                                Thread.Sleep(Timeout.Infinite);
                            }
                            switch (input)
                            {
                                case "login":
                                    // The URL is read from the server each time "login" is typed,
                                    // not cached at startup.
                                    localUrl = httpServe._LocalUrl;
                                    try
                                    {
                                        // On failure the URL is printed so it can be opened by
                                        // hand.
                                        Process.Start(localUrl);
                                    }
                                    catch
                                    {
                                        Console.WriteLine("自动打开系统失败！请复制链接到浏览器手动打开~~ " + localUrl);
                                    }

                                    break;
                                case "clear":
                                    Console.Clear();
                                    break;
                                case "about":
                                    Console.WriteLine("此软件是" + appCode.ToUpper() + "的PRO版。开发者：李明   官网：" + siteUrl + "  联系邮箱：contact@product-site.example");
                                    break;
                                default:
                                    break;

                            }

                            Console.Write(">>");
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("运行出现问题...\r\n" + ex.ToString());
                        // Waits for Enter so the error stays visible before the process exits.
                        Console.ReadLine();
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
                else
                {
                    // A second instance does not start a server. It points the user to the running
                    // window and waits for Enter.
                    Console.WriteLine("请在已经打开的控制台窗口【" + appCode + "】中输入login打开网页，谢谢！");
                    Console.ReadLine();
                }
            }
            
        }

        /// <summary>
        /// Mono的命名Mutex不跨进程，另以文件锁判断是否已有实例在运行
        /// </summary>
        private static bool LockInstance(string appCode)
        {
            try
            {
                // FileShare.ReadWrite lets every instance open the file. Exclusivity comes from
                // Lock on byte 0, which throws IOException while another process holds it. The
                // stream stays in a static field so the lock lasts as long as the process.
                instanceLock = new FileStream(Path.Combine(Path.GetTempPath(), appCode + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                instanceLock.Lock(0, 1);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        


    }

   
}
