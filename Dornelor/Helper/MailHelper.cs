using System;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace Dornelor
{
    public class MailHelper
    {
        /// <summary>
        /// 发送html邮件
        /// </summary>
        public static Result Send(string from, string to, string subject, string body, string host, int port, string account, string password)
        {
            Result result = new Result();
            try
            {
                // Never throws. Any failure, including a malformed address in the constructor, is
                // reported through Result.ErrorString.
                using (MailMessage message = new MailMessage(from, to, subject, body))
                using (SmtpClient client = new SmtpClient(host, port))
                {
                    // The body is always sent as HTML, in UTF-8 like the subject.
                    message.IsBodyHtml = true;
                    message.BodyEncoding = Encoding.UTF8;
                    message.SubjectEncoding = Encoding.UTF8;
                    // Credentials are always set, even when account is empty.
                    client.Credentials = new NetworkCredential(account, password);
                    client.Send(message);
                }
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = "邮件发送失败：" + ex.Message;
            }
            return result;
        }
    }
}
