using System;

namespace MellaNor
{
    public static class JalteNoEmail
    {
        public static void SendEmail(string subject, string body)
        {
            // Any exception from building or sending is caught and dropped, so callers never learn
            // whether the email went out.
            try 
            {
                System.Net.Mail.SmtpClient smtpClient=new System.Net.Mail.SmtpClient();

                System.Net.Mail.MailMessage mailMessage = new System.Net.Mail.MailMessage();


                smtpClient.Host = "mail.mailhost.example";
                smtpClient.Port = 25;

                // Authenticates as the same account used as the From address below.
                smtpClient.Credentials = new System.Net.NetworkCredential("sender@mailhost.example", "YOUR_SMTP_PASSWORD");

                mailMessage.Subject = subject;
                mailMessage.Body = body;
                mailMessage.From = new System.Net.Mail.MailAddress("sender@mailhost.example");
                mailMessage.To.Add(new System.Net.Mail.MailAddress("recipient1@mailhost.example"));
                mailMessage.To.Add(new System.Net.Mail.MailAddress("recipient2@mailhost.example"));
                mailMessage.To.Add(new System.Net.Mail.MailAddress("recipient3@mailhost.example"));
                // One blocking send delivers to all three recipients together.
                smtpClient.Send(mailMessage);
            }
             catch (Exception){

             }
        }
    }
}
