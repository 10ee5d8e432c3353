/*
 * Wraps HTTP GET and POST calls to a fixed API base address as UniRx observables. Each request
 * times out after five seconds, and gzip bodies are decompressed before they reach subscribers.
 * Callers may pass a retry delegate; when they do, request errors and null bodies open a Reconnect
 * dialog that can rerun it. DeserializeJson then screens the parsed replies for maintenance,
 * outdated-version and error markers before handing the JSON on. It returns null whenever it shows
 * a dialog instead.
 */
using System;
using System.IO;
using Ionic.Zlib;
using SimpleJSON;
using System.Text;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class NetworkManager : MonoBehaviour {
	/// <summary>
	/// Seconds allowed for each request before Timeout raises a TimeoutException.
	/// </summary>
	private static float TIMEOUT_TIME = 5f;
	private static string AppUrl = "http://api.game.example/api/";
	public static string SocketUrl = "ws://socket.game.example/socket.io/?transport=websocket";
	/// <summary>
	/// Sent with every request so the server may gzip its reply; ReadData undoes that.
	/// </summary>
	private static Dictionary<string, string> requestHeader = new Dictionary<string, string> () {
		{ "Accept-Encoding", "gzip" }
	};

	public UnityEngine.Events.UnityEvent appContinueEvent;

	public static IObservable<string> CreatePost(string uri, WWWForm form, IProgress<float> progress=null, GameDelegate httpRetryFunc=null, bool isShowLoading=true) {
		// Every POST carries this field, while CreateGet adds nothing to its request.
		form.AddField ("ver_android", 16);
		if(isShowLoading == true)
		{
			MessageDialogue.ShowMessage ("Loading...", MessageDialogue.Type.Loading, null, null, false, null);
		}
		SocketObject.Instance.ConnectSocket ();

		return ObservableWWW.PostWWW (NetworkManager.AppUrl + uri, form, NetworkManager.requestHeader, progress)
            .Timeout(TimeSpan.FromSeconds (TIMEOUT_TIME))
            .CatchIgnore((WWWErrorException ex) => {
                Debug.Log(ex.RawErrorMessage);
                if (httpRetryFunc != null) {
                    NetworkManager.ErrorResponse(httpRetryFunc, "Server error", ex);
                }
            })
            .Select (www => {
                var res = ReadData(www);
                // A null body is reported as a lost connection but is still passed on, so
                // subscribers must handle null.
                if (res == null && httpRetryFunc != null) {
                    NetworkManager.ErrorResponse(httpRetryFunc, "You have lost your connection to the server. Please check your internet connection and try again.");
                }
                return res;
            });
			
	}
	public static IObservable<string> CreateGet(string uri, IProgress<float> progress=null, GameDelegate httpRetryFunc=null) {
        return ObservableWWW.GetWWW (NetworkManager.AppUrl + uri, NetworkManager.requestHeader, progress)
            .Timeout(TimeSpan.FromSeconds (TIMEOUT_TIME))
            .CatchIgnore((WWWErrorException ex) => {
                Debug.Log(ex.RawErrorMessage);
                if (httpRetryFunc != null) {
                    NetworkManager.ErrorResponse(httpRetryFunc, "Server error", ex);
                }
            })
            .Select (www => {
                var res = ReadData(www);
                if (res == null && httpRetryFunc != null) {
                    NetworkManager.ErrorResponse(httpRetryFunc, "You have lost your connection to the server. Please check your internet connection and try again.");
                }
                return res;
            });
	}

	private static string ReadData(WWW www) {
		var contentEncodingStr = string.Empty;
		string text = string.Empty;
		// If the header is missing, contentEncodingStr stays null and the body is read as plain
		// text.
		www.responseHeaders.TryGetValue ("CONTENT-ENCODING", out contentEncodingStr);
		if (contentEncodingStr == "gzip") {
			using (MemoryStream stream = new MemoryStream (www.bytes)) {
				using (GZipStream zipStream = new GZipStream (stream, CompressionMode.Decompress)) {
					using (StreamReader reader = new StreamReader (zipStream, Encoding.UTF8)) {
						text = reader.ReadToEnd ();
					}
				}
			}
		} else {
			text = www.text;
		}
		return text;
	}

	public static IObservable<string> LoadLocalConfig(string url) {
		// Yields the stored string, or null when the key is absent, as an observable so it can sit
		// beside network calls in WhenAll.
		return Observable.Return<string>(PlayerPrefs.GetString (url, null));
	}
	/// <summary>
	/// True only when the array exists and holds no null entry; an empty array counts as loaded.
	/// </summary>
	public static bool CheckResArrayLoaded(string[] res) {
		if (res == null) {
			return false;
		}
		var result = true;
		for (var i = 0; i < res.Length; ++i) {
			if (res [i] == null) {
				result = false;
				break;
			}
		}
		return result;
	}
	public static void ErrorResponse(GameDelegate reconnectCallback, string msg, System.Exception ex=null) {
        if (ex != null) {
            UnityEngine.Debug.LogException(ex);    
        }
		

		string showMsg;
		// The exception type picks the message, so msg is used only when ex is null. For example,
		// a TimeoutException shows the timeout text whatever msg says.
		if (ex != null) {
			if (ex is System.TimeoutException) {
				showMsg = "Server timeout, try reconnecting or try again later.";
			} else if (ex is WWWErrorException) {
				showMsg = "You have lost your connection to the server. Please check your internet connection and try again.";
			} else {
				showMsg = ex.ToString ();
			}
		} else {
			showMsg = msg;
		}

		var type = MessageDialogue.Type.Error;
		// With a retry delegate the dialog becomes Reconnect, so the user can rerun the request;
		// without one it is a plain error.
		if (reconnectCallback != null) {
			type = MessageDialogue.Type.Reconnect;
		}

		MessageDialogue.ShowMessage (showMsg, type, reconnectCallback, null, false, null);
	}
	public static JSONNode DeserializeJson(string res, bool showErrorMessage=true) {
		// Keys are checked in this order: maintenance, version_outdate, error. The first one
		// present decides the outcome, and the first two always return null.
		var rootNode = JSONNode.Parse (res);
		if (rootNode != null) {
			if (rootNode ["maintenance"] != null) {
				MessageDialogue.ShowMessage("The game is under maintenance, please try again later or check discord.", MessageDialogue.Type.NoCloseGoForum, null, null, false, null);
				return null;
			} else if (rootNode ["version_outdate"] != null) {
				MessageDialogue.ShowMessage("Game version is outdated, please update the game", MessageDialogue.Type.Update, null, null, false, null);
				return null;
			} else if (rootNode ["error"] != null) {
				var errorNode = rootNode ["error"];
				// When showErrorMessage is false, an error reply is not screened and the whole
				// root is returned, leaving the caller to read the error.
				if (showErrorMessage) {
					switch (errorNode ["message"].Value) {
					case "suspend":
						MessageDialogue.ShowMessage ("Account suspended.", MessageDialogue.Type.NoCloseGoForum, null, null, false, null);
						break;
					case "invalid ads key":
						MessageDialogue.ShowMessage ("Invalid video ads key, server unable to process video ads rewards.", MessageDialogue.Type.AutoClose, null, null, false, null);
						break;
					case "invalid combat":
						// This dialog's Continue action loads the Base scene.
						MessageDialogue.ShowMessage ("Combat has ended, unable to process result.", MessageDialogue.Type.Close, null, NetworkManager.ReturnToBaseScene, false, null, "Continue");
						break;
					default:
						MessageDialogue.ShowMessage (errorNode ["message"].ToString (), MessageDialogue.Type.Error, null, null, false, null);
						break;
					}
					return null;
				}
			}
		} else {
			return null;
		}
		return rootNode;
	}

	public static bool HasDbDuplicate(string res) {
		var rootNode = JSONNode.Parse (res);
		if (rootNode != null) {
			// Only a duplicate-entry error gives true; a parse failure or any other error gives
			// false.
			if (rootNode ["error"] != null && rootNode ["error"] ["message"].Value == "ER_DUP_ENTRY") {
				return true;
			}
		}
		return false;
	}

	public static void ReturnToBaseScene() {
		SceneManager.LoadScene ("Base");
	}
}
