/*
 * Sends player feedback text to a chat webhook and opens the community or questionnaire pages.
 * SendFeedback rejects empty input; otherwise it starts a coroutine that posts the text as JSON.
 * The coroutine reports through a callback, which clears the input and puts a status message in
 * the placeholder.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.Networking;
using System.Text;

namespace Brinetor{
	public class Feedback : MonoBehaviour{
		public TMP_InputField inputField;
		public TextMeshProUGUI placeholder;
		private string webhook_link="https://discord.com/api/webhooks/WEBHOOK_ID/WEBHOOK_TOKEN";
		private string directLink="https://discord.gg/EXAMPLE";
		public string questionaireLink;

		public void SendFeedback(){
			string message=inputField.text;
			if(message==""){
				placeholder.text="Please write your message here. Thank you...";
				return;
			}
			// The input is cleared on both outcomes, so a failed message must be typed again.
			StartCoroutine(SendWebhook(webhook_link,message,delegate(bool success){
				if(success){
					inputField.text="";
					placeholder.text="Feedback sent successfully. Thank you...";
				}else{
					inputField.text="";
					placeholder.text="Failed to send message! Please try again or go to discord page...";
				}
			}));
		}

		IEnumerator SendWebhook(string link,string message,System.Action<bool> action){
			using(UnityWebRequest www=new UnityWebRequest(link,"POST")){
				// Backslashes are doubled first so that the backslashes added for quotes and
				// control characters are not doubled again. For example, a"b becomes a\"b.
				string escaped=message.Replace("\\","\\\\").Replace("\"","\\\"").Replace("\n","\\n").Replace("\r","\\r").Replace("\t","\\t");
				www.uploadHandler=new UploadHandlerRaw(Encoding.UTF8.GetBytes($"{{\"content\":\"{escaped}\"}}"));
				www.uploadHandler.contentType="application/json";
				www.downloadHandler=new DownloadHandlerBuffer();
				yield return www.SendWebRequest();
				// Only connection and protocol errors count as failure, and every other result is
				// reported as success.
				if(www.result==UnityWebRequest.Result.ConnectionError || www.result==UnityWebRequest.Result.ProtocolError){
					Debug.LogError(www.error);
					action(false);
				}else{
					Debug.Log("Webhook response: "+www.downloadHandler.text);
					action(true);
				}
			}
		}

		public void GotoDiscord(){
			Application.OpenURL(directLink);
		}

		public void Quuestionaire(){
			Application.OpenURL(questionaireLink);
		}
	}
}
