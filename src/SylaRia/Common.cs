/*
 * Holds one shared set of configuration values and runtime handles that other classes read
 * directly through internal fields; Mailer, for example, builds its mail hosts, station id and log
 * paths from them and locks the mx mutex while packing log files.
 */
using System;
using System.Threading;

namespace SylaRia
{
  internal class Common
  {
    internal string sURL;
    internal string sDomain;
    internal string sUser;
    internal string sPassword;
    internal string sOrgName;
    internal string sOrganization;
    internal string sBusinessUnit;
    internal string sPOS;
    internal string sFTP;
    internal string sFTPUser;
    internal string sFTPPassword;
    internal bool bRound;
    internal bool bQueueProcess;
    internal bool bPrintMessage;
    internal int iTimeout;
    internal decimal dMinSumm;
    internal decimal dMinPercent;
    internal decimal dQueueMinuts;
    internal decimal dUpdateHours;
    internal string sPOSName;
    internal string sPOSAddress;
    internal Parameter[] param = new Parameter[0];
    /// <summary>
    /// Placed directly in front of file names such as sylaria.log, so a non-empty value needs a
    /// trailing path separator.
    /// </summary>
    internal string sWorkDir;
    internal string sHttpProxy;
    internal int iHttpPort;
    internal string sProxyUser;
    internal string sProxyPassword;
    internal string sProxyDomain;
    internal string sBankFolder;
    internal bool bUseProxy;
    internal bool bDeleteProxy;
    internal Version ver = new Version();
    internal decimal dOffPercent;
    internal bool bHashUpperCase;
    internal bool bWriteoffRequest;
    internal bool bNewErrors;
    internal bool bUploadLogs;
    internal int iSlipWidth = 58;
    internal string[] bankCards = new string[] { };
    internal string[] woCards = new string[] { };
    internal string[] demoCards = new string[] { };
    internal string sCurrentIP;
    /// <summary>
    /// Mailer calls WaitOne and ReleaseMutex on this before packing a log, so it must be set before
    /// any log is mailed.
    /// </summary>
    internal Mutex mx;
    internal Mutex mxqueue;
    internal bool bWideSlip;
    internal int iRKMode;
    internal bool bChekTestURL;
    internal bool bRetCorrect;
    internal bool bSendLogFTP;
    internal bool bSendLogTFTP;
    internal bool bSendLogMail;
    /// <summary>
    /// A bare domain: Mailer prefixes it with smtp. and pop3. to get the two mail hosts.
    /// </summary>
    internal string sSMTPServer;
    internal string sEmailAdress;
    internal string sEmailPassword;
    internal string sDefaultEmail;
    internal int iEmailCheckPeriod;
    internal bool bDebug;
    internal bool bRetErrorInCardID;
    public Common() { }
  }
}
