/*
 * Provides remote control of a station by e-mail. CheckEmail polls a POP3 mailbox for messages
 * whose subject equals the organization.businessunit.pos id. A Set Settings message from
 * sDefaultEmail has its lines applied through SetSettings, and a confirmation is sent back. Other
 * messages are scanned for Get Log lines, which are answered with the gzipped current or dated
 * log. All outgoing mail goes through SendMail, which logs failures instead of throwing, so the
 * packed temporary files are deleted whether or not the send succeeded.
 */
using System;
using System.Net.Mail;

namespace SylaRia
{
  class Mailer
  {
    internal Common cmn;
    internal SylaRia lc;
    internal string sLogFile = "sylaria.log";
    private string myId;
    public Mailer(Common cmnIn, SylaRia lcIn)
    {
      this.cmn = cmnIn;
      this.lc = lcIn;
      if (this.cmn.sWorkDir != null && this.cmn.sWorkDir != String.Empty)
      { //если рабочий каталог задан
        this.sLogFile = this.cmn.sWorkDir + this.sLogFile;
      }
      // The id matched against incoming subjects, e.g. org "A", unit "B", POS "7" gives "A.B.7".
      myId = cmn.sOrganization + "." + cmn.sBusinessUnit + "." + cmn.sPOS;
    }
    /// <summary>
    /// Splits text into lines by writing it to tmp.txt in the current directory and reading it
    /// back. Reading stops at the first empty line, so "a=1\nb=2\n\nc=3" yields only "a=1" and
    /// "b=2".
    /// </summary>
    internal string[] GetStrings(string s)
    {
      System.IO.StreamWriter streamWriter = new System.IO.StreamWriter("tmp.txt", false);
      streamWriter.Write(s);
      streamWriter.Close();

      string[] r = { };
      System.IO.StreamReader streamReader = new System.IO.StreamReader("tmp.txt");
      while (true)
      {
        s = streamReader.ReadLine();
        if (s == null | s == String.Empty)
        {
          break;
        }
        // The array grows by one element per line, copying all previous lines each time.
        string[] tmp2 = new string[r.Length + 1];
        r.CopyTo(tmp2, 0);
        tmp2[tmp2.Length - 1] = s;
        r = tmp2;
      }
      streamReader.Close();
      System.IO.File.Delete("tmp.txt");
      return r;
    }
    private void SendOldLog(string date, string adress)
    {
      // The date text names the file directly, so "Get Log 2020-01-01" looks for
      // Log\2020-01-01.log under the work directory.
      string sF = cmn.sWorkDir + "Log\\" + date;
      string sB = "Log file in attach";
      string sT = "Log " + myId;
      string[] attachs = {};
      bool exists = false;
      if (System.IO.File.Exists(sF + ".log"))
      {
        // Packing runs under the shared mutex, and the path PackFileGz returns replaces sF, so
        // that packed file is attached and later deleted.
        cmn.mx.WaitOne();
        try
        {
          sF = lc.PackFileGz(sF, ".log");
        }
        finally
        {
          cmn.mx.ReleaseMutex();
        }
        attachs = new string[1];
        attachs[0] = sF;
        exists = true;
      }
      else
      {
        // The reply is still sent when the log is missing, with no attachment and this body
        // instead.
        sB = "File not found";
      }

      this.SendMail(cmn.sSMTPServer, cmn.sEmailAdress, cmn.sEmailAdress, cmn.sEmailPassword, adress, sT, sB, attachs);

      if (exists)
      {
        System.IO.File.Delete(sF);
      }
    }
    private void SendCurrentLog(string adress)
    {
      string sF = cmn.sWorkDir + "sylaria";
      string sB = "Log file in attach";
      string sT = "Log " + myId;
      string[] attachs = { };
      bool exists = false;
      if (System.IO.File.Exists(sF + ".log"))
      {
        cmn.mx.WaitOne();
        try
        {
          sF = lc.PackFileGz(sF, ".log");
        }
        finally
        {
          cmn.mx.ReleaseMutex();
        }
        attachs = new string[1];
        attachs[0] = sF;
        exists = true;
      }
      else
      {
        sB = "File not found";
      }

      this.SendMail(cmn.sSMTPServer, cmn.sEmailAdress, cmn.sEmailAdress, cmn.sEmailPassword, adress, sT, sB, attachs);

      if (exists)
      {
        System.IO.File.Delete(sF);
      }
    }

    internal void SetSettings(string[] s)
    {
      for (int i=0; i<s.Length; i++ )
      {
        string t = s[i];
        int fst;
        // Only the first '=' splits, so " Round = 1=2" gives name "Round" and value "1=2"; lines
        // without '=' are skipped.
        fst = t.IndexOf("=", 0);
        if (fst > -1)
        {
          string name = t.Substring(0, fst).Trim();
          string val = t.Substring(fst + 1, t.Length - fst - 1).Trim();
          lc.WriteLog(name + ": " + val);
          lc.SetParameter(name, val);
        }
      }
    }
    internal void CheckEmail()
    {
      Pop3Lib.Client pop3 = null;
      try
      {
        // The whole mailbox session is inside one try, so any exception ends processing of the
        // remaining messages and is only logged.
        pop3 = new Pop3Lib.Client("pop3." + cmn.sSMTPServer, cmn.sEmailAdress, cmn.sEmailPassword);
        Pop3Lib.MailItem MI; int fst;
        const string sLogRequest = "Get Log";
        const string sSettingsUpdateRequest = "Set Settings";
        while (pop3.NextMail(out MI))
        {
          if (MI.Subject == this.myId)
          {
            string temp = (string)MI.Data;
            
            fst = temp.IndexOf(sSettingsUpdateRequest);
            // Settings are applied only when the marker appears and the return path equals
            // sDefaultEmail ignoring case; otherwise the message falls through to the Get Log
            // scan.
            if (fst != -1 & String.Compare(MI.ReturnPath.Address, cmn.sDefaultEmail, true) == 0)
            {
              // Everything after the first marker is taken as settings text, one name=value per
              // line.
              temp = temp.Substring(fst + sSettingsUpdateRequest.Length).Trim();
              string[] sstrings;
              if (temp != "")
              {
                sstrings = GetStrings(temp);
                this.SetSettings(sstrings);
              }
              string[] attachs = { };
              this.SendMail(cmn.sSMTPServer, cmn.sEmailAdress, cmn.sEmailAdress, cmn.sEmailPassword, MI.ReturnPath.Address, "Settings " + myId, "Установки применены", attachs);
            }
            else
            {
              string[] sstrings = GetStrings(temp);
              foreach (string s in sstrings)
              {
                string tmp = s;
                fst = tmp.IndexOf(sLogRequest);
                if (fst != -1)
                {
                  // Text after Get Log on the same line is the log date; with none, the current
                  // sylaria.log is sent.
                  tmp = tmp.Substring(fst + sLogRequest.Length).Trim();
                  if (tmp != "")
                  {
                    this.SendOldLog(tmp, MI.ReturnPath.Address);
                  }
                  else
                  {
                    this.SendCurrentLog(MI.ReturnPath.Address);
                  }
                }
              }
            }

            // Only messages with a matching subject are deleted; others stay in the mailbox.
            pop3.Delete();
          }
        }
      }
      catch (Exception e)
      {
        this.lc.WriteLog(this.lc.Now() + " Ошибка проверки e-mail: " + e.ToString());
      }
      finally
      {
        if (pop3 != null)
        {
          pop3.Close();
        }
      }
    }
    /// <summary>
    /// sFile is given without its .log extension, as PackFileGz receives the extension separately;
    /// the packed copy goes to sDefaultEmail and is then deleted.
    /// </summary>
    internal void SendLog(string sFile)
    {
      cmn.mx.WaitOne();
      try
      {
        sFile = lc.PackFileGz(sFile, ".log");
      }
      finally
      {
        cmn.mx.ReleaseMutex();
      }

      string sT = "Log " + cmn.sOrganization + "." + cmn.sBusinessUnit +
        "." + cmn.sPOS;

      string sB = "Log file in attach";

      string[] attachs = new string[1];
      attachs[0] = sFile;
      this.SendMail(cmn.sSMTPServer, cmn.sEmailAdress, cmn.sEmailAdress,
        cmn.sEmailPassword, cmn.sDefaultEmail, sT, sB, attachs);
      System.IO.File.Delete(sFile);
    }

    internal void SendMail(string server, string fromPost, string username,
      string password, string toPost, string subj, string body, string[] files)
    {
      MailMessage mm = new MailMessage();
      try
      {
        // The SMTP host is built as smtp.<server> and then used on port 587 with SSL and the
        // mailbox credentials.
        SmtpClient sc = new SmtpClient("smtp." + server);

        mm.From = new MailAddress(fromPost);
        mm.To.Add(toPost);
        mm.Subject = subj;
        mm.Body = body;

        Attachment attch = null;
        if (files != null && files.Length > 0)
        {
          for (int i = 0; i < files.Length; i++)
          {
            if (files[i] != null & files[i] != String.Empty)
            {
              attch = new Attachment(files[i]);
              mm.Attachments.Add(attch);
            }
          }
        }

        sc.Port = 587;
        sc.Credentials = new System.Net.NetworkCredential(username, password);
        sc.EnableSsl = true;

        sc.DeliveryMethod = SmtpDeliveryMethod.Network;
        sc.Send(mm);
        if (attch != null)
        {
          attch.Dispose();
        }
      }
      catch (Exception e)
      {
        // Errors are logged and not rethrown, so callers cannot tell whether the mail was sent.
        this.lc.WriteLog(this.lc.Now() + " Ошибка отправки e-mail: " + e.ToString());
      }
      finally
      {
        mm.Dispose();
      }
    }
  }
}
