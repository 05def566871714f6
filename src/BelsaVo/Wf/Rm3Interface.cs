/*
 * Exchanges text with another desktop window through WM_COPYDATA. RunSql调试器 finds a running
 * process by name and sends it a "Sql调试:" message carrying path, name and the RediElm XML.
 * OnReceive unpacks a message received by this application.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace BelsaVo.Wf {
	public static class Rm3Interface {
		public static int WM_COPYDATA=0x4A;

		public struct COPYDATASTRUCT {
			public IntPtr dwData;
			public int cbData;
			[MarshalAs(UnmanagedType.LPStr)]
			public string lpData;
		}

		[DllImport("User32.dll",EntryPoint="SendMessage")]
		private static extern int SendMessage(int hWnd,int Msg,int wParam,ref COPYDATASTRUCT lParam);
		[DllImport("User32.dll",EntryPoint="FindWindow")]
		private static extern int FindWindow(string lpClassName,string lpWindowName);

		public static void OnReceive(System.Windows.Forms.Message msg) {
			var cds=(COPYDATASTRUCT)msg.GetLParam(typeof(COPYDATASTRUCT));
			string str=cds.lpData;
			Gbl.Page.Prompt("接收到数据："+str);
			if(str.StartsWith("刷新代码:")){
				// The text after the five-character prefix is split at "/" into ns and jk.
				str.Substring(5).Split2("/",out string ns,out string jk);
			}else{
				throw Gbl.Exception(null);
			}
		}
		public static void RunSql调试器(string path,string name,RediElm redi) { //wf对外
			var pro=System.Diagnostics.Process.GetProcessesByName("Rm3").FirstOrDefault();
			// If no such process is running, nothing is sent.
			if(pro!=null) {
				SendSql调试器(pro,path,name,redi);
			}
		}
		private static void SendSql调试器(System.Diagnostics.Process pro,string path,string name,RediElm redi) {
			string text="Sql调试:"+path+"|"+name+"|"+redi.OuterXml;
			int hWnd=(int)pro.MainWindowHandle;

			if(hWnd==0){ throw Gbl.Exception(null);}
			byte[] by=System.Text.Encoding.Default.GetBytes(text);
			int len=by.Length;
			COPYDATASTRUCT cds;
			cds.dwData=(IntPtr)0;
			// cbData is the Encoding.Default byte length of the text plus one for the terminating
			// zero that LPStr marshaling appends.
			cds.cbData=len+1;
			cds.lpData=text;

			SendMessage(hWnd,WM_COPYDATA,0,ref cds);
		} //向窗口发送消息
	}
}
