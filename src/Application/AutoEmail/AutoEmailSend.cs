using System;
using System.Net.Mail;
using FASTER.Application.Common;

namespace FASTER.Application.AutoEmail
{
    /// <summary>
    /// Sends an HTML email through the SMTP server and port of the application settings. Address lists are
    /// comma separated; a blank Cc or Bcc is left out
    /// </summary>
    public class AutoEmailSend
    {
        private readonly string _to, _cc, _bcc, _from, _body, _subject;

        public AutoEmailSend(string to, string cc, string bcc, string from, string body, string subject)
        {
            _to = to;
            _cc = cc;
            _bcc = bcc;
            _from = from;
            _body = body;
            _subject = subject;
        }

        public void SendAutoEmail()
        {
            using (MailMessage message = new MailMessage())
            using (SmtpClient client = new SmtpClient(ApplicationSettingsInfo.GetInfo(ApplicationSetting.EmailSMTPServer).Value,
                Convert.ToInt32(ApplicationSettingsInfo.GetInfo(ApplicationSetting.EmailSMTPServerPort).Value)))
            {
                message.From = new MailAddress(_from);
                message.To.Add(_to);
                if (!string.IsNullOrWhiteSpace(_cc))
                {
                    message.CC.Add(_cc);
                }
                if (!string.IsNullOrWhiteSpace(_bcc))
                {
                    message.Bcc.Add(_bcc);
                }
                // A subject is one line: the line breaks of a template's text become spaces
                message.Subject = string.Join(" ", _subject.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                message.Body = _body;
                message.IsBodyHtml = true;
                client.Send(message);
            }
        }
    }
}
