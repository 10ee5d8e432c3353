/*
 * One selectable portrait in the portrait menu. init marks the item as chosen when it matches the
 * player's current portrait and loads its sprite. A press posts the choice to the server. On
 * success it updates GameState, refreshes the overlay's profile image and the portrait menu's
 * chosen index, and then shows a confirmation dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;




public class PlayerPortraitMenuItem : MonoBehaviour {
	
	public int currentPortraitId;
	public BaseSceneProperties baseSceneProperties;

	public Image portraitSprite;
	public Image chosenImage;
	public Button button;

    public void init(int portraitId){
    	// The mark is cleared first so that a reused item loses a stale highlight before the check
    	// below.
    	setChosen (false);
		button = GetComponent<Button> ();
		currentPortraitId = portraitId;
   		if (GameState.me.playerPortraitId == currentPortraitId) {
   			setChosen (true);
   		}
   		portraitSprite.sprite = GameState.PortraitImage (portraitId);
    }

    public void setChosen(bool isChosen){
    	chosenImage.gameObject.SetActive (isChosen);
    }

	private void confirmChangeProfileImage(){
		OnConfirmChangeProfileImage ();
	}

	private void OnConfirmChangeProfileImage(){
		WWWForm form = new WWWForm ();
		form.AddField ("player_token", GameState.me.GameAccessToken);
		// Sends the id captured in init, not a value read at press time.
		form.AddField ("chosen_profile_image_id",currentPortraitId);

		GameDelegate callServerWithRetryFunc = null;
		callServerWithRetryFunc = delegate() {
			// The self-referencing delegate lets a failed request be retried with the same form.
			NetworkManager.CreatePost ("/players/changePlayerProfileImage", form, null, callServerWithRetryFunc).Subscribe (
				xs => {
					changePlayerPortraitDataRes (xs);
				}, ex => {
					NetworkManager.ErrorResponse (callServerWithRetryFunc, "Error", ex);
				});
		};
		callServerWithRetryFunc ();
	}

	public void changePlayerPortraitDataRes(string res){
		MessageDialogue.Hide ();
		// Local state changes only after the server accepts, so a refused request leaves the old
		// portrait chosen.
		if (NetworkManager.DeserializeJson (res) == null) return;
		GameState.me.playerPortraitId = currentPortraitId;
		this.baseSceneProperties.baseMenuManager.overlayMenu.setPlayerProfileImage ();
		this.baseSceneProperties.baseMenuManager.playerPortraitMenu.setChosenPortraitIndex (currentPortraitId);

		MessageDialogue.ShowMessage("Profile image is changed.", MessageDialogue.Type.Confirm, onConfirmProfileImageChanged);
	}

	public void onConfirmProfileImageChanged(){
		MessageDialogue.Hide ();
	}


	public void onPress(){
		confirmChangeProfileImage ();
    }

}
