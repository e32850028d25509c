using System;
using System.Threading;

using System.Collections.Generic;
using System.Windows.Forms;
using TeltaTo.Properties;

namespace TeltaTo
{
	/// <summary>
	/// Current user is viewing some body else's content
	/// 
	/// </summary>
	public class BaseCamViewerFrom : Form
	{
		protected byte[] audioMessage;
		protected String textMessage;		
		protected long broadcasterID;
		protected List<String> chatHistory = new List<String>();

		public BaseCamViewerFrom()
		{
		}

		/// <summary>
		/// Adds some text to the chat history
		/// </summary>
		/// <param name="msgs"></param>
		protected void AddChat(String[] msgs)
		{
			for (int i = 0; i < msgs.Length; i++)
			{
				// Each message goes to the front, so the newest text is always at index 0, which
				// the viewer's status line reads. Within one batch the order flips: for {"a","b"},
				// "b" ends up first.
				chatHistory.Insert(0, msgs[i]);
			}
		}

		/// <summary>
		/// Launch the chat window
		/// </summary>
		protected void ShowChatScreen()
		{
			// The chat screen gets a copy of the history taken now. Lines added while it is open
			// do not appear in it.
			ChatScreen chat = new ChatScreen(chatHistory.ToArray(), broadcasterID);
			chat.Owner = this;
			chat.ShowDialog();			
			chat.Dispose();

			//Check if the user wants to send a text
			if (chat.Message != null)
			{
				// The text goes through a field because the thread start takes no argument.
				// Sending on its own thread keeps the service call off the UI thread.
				textMessage = chat.Message;
				new Thread(SendTextMessage).Start();                
			}
		}

		/// <summary>
		/// start the voice recorder
		/// </summary>
		protected void ShowVoiceRecorder()
		{
			VoiceMessageScreen frm = new VoiceMessageScreen(broadcasterID);
			frm.Owner = this;
			frm.ShowDialog();			
			// The recording is read before the form is disposed.
			audioMessage = frm.AudioData;
			frm.Dispose();

			//Check if the user wants to send a audio
			if (!frm.Cancelled)
			{
                new Thread(SendAudioMessage).Start();                
			}
		}		

		/// <summary>
		/// Send an voice message
		/// </summary>
		protected void SendAudioMessage()
		{
			// A failure goes into the chat history, so the status line tells the user.
			try
			{
                //Zip the audio
                audioMessage = ZipUtils.Compress(audioMessage);
                //Send Audio                
				DispatcherState.service.SendVoiceMessage(DispatcherState.UID, broadcasterID, audioMessage, -1);
				
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				AddChat(new String[] { "Voice not sent: " + e.Message });
			}				
		}

		/// <summary>
		/// Send a text message
		/// </summary>
		protected void SendTextMessage()
		{
			try
			{
				DispatcherState.service.BroadcastText(DispatcherState.UID,
													  broadcasterID,
													  textMessage);				
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				AddChat(new String[] { "Text not sent: " + e.Message });
			}						
		}
	}
}
