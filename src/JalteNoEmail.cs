using System;
using System.Configuration;

namespace MellaNor
{
    public static class JalteNoEmail
    {
        public static void SendEmail(string subject, string body)
        {
            // Any exception from building or sending reaches the caller, so a mail that did not go out
            // is never taken for one that did.
            try 
            {
                using (System.Net.Mail.SmtpClient smtpClient=new System.Net.Mail.SmtpClient())
                using (System.Net.Mail.MailMessage mailMessage = new System.Net.Mail.MailMessage())
                {
                    smtpClient.Host = "mail.mailhost.example";
                    smtpClient.Port = 25;
                    // STARTTLS before the login, so the password does not cross the network in clear text.
                    smtpClient.EnableSsl = true;

                    // Authenticates as the same account used as the From address below, with App.config's smtpPassword.
                    smtpClient.Credentials = new System.Net.NetworkCredential("sender@mailhost.example", ConfigurationManager.AppSettings["smtpPassword"]);

                    mailMessage.Subject = subject;
                    mailMessage.Body = body;
                    mailMessage.From = new System.Net.Mail.MailAddress("sender@mailhost.example");
                    mailMessage.To.Add(new System.Net.Mail.MailAddress("recipient1@mailhost.example"));
                    mailMessage.To.Add(new System.Net.Mail.MailAddress("recipient2@mailhost.example"));
                    mailMessage.To.Add(new System.Net.Mail.MailAddress("recipient3@mailhost.example"));
                    // One blocking send delivers to all three recipients together.
                    smtpClient.Send(mailMessage);
                }
            }
             catch (Exception){
                 throw;
             }
        }
    }
}
