/*
 * Runs the IMGUI sign-in screen, which signs players in, creates accounts or starts a guest
 * session against PHP scripts, and keeps level, rank and upgrade-budget figures in static fields.
 * OnGUI shows the form only while nobody is logged in and a Photon connection exists, and its
 * buttons start the Login coroutine. Login posts the form, parses the reply, and may start itself
 * again. A guest first gets an identifier back and then logs in again with it as both login and
 * password. Successful logins call updateXPstats, which can start UpdateRank, and then
 * savePlayerCountryCode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System;
using System.Security.Cryptography;
using System.Text;

public class phpLogin : MonoBehaviour
{
	Game g;
	
	public GUISkin customSkin;
	
	/// <summary>
	/// The request of the running Login coroutine, kept in a field so its branches can read the
	/// reply text and dispose it.
	/// </summary>
	WWW www;
	
	/// <summary>
	/// Time.time of the last login request. Zero means no request has been made yet, and Login
	/// waits until 8 seconds have passed since a nonzero value.
	/// </summary>
	private float timeOfLastLoginAttempt;
	

	public int width = 250;
	public int formTextWidth = 300;
	public int height = 170;
	public float yposCoef = 0.5f;
	
	/// <summary>
	/// Chooses which form OnGUI draws and is posted as the guiMode field with every login request.
	/// </summary>
	private string guiMode = "login"; //login, newAccount

	/// <summary>
	/// Set when the server accepts a login. While true, OnGUI only keeps the Photon connection up
	/// and Login returns at once.
	/// </summary>
	[System.NonSerialized]
	public static bool logged=false;
	/// <summary>
	/// Guest-session identifier from the reply. When it is non-empty, it is posted as the login for
	/// the country code and it stops the typed login from being saved.
	/// </summary>
	[System.NonSerialized]
	public static string loggedWithIP=string.Empty;
	[System.NonSerialized]
	public static bool isGuest=false;
	
	[HideInInspector]
	public string formText=string.Empty;
		
	/// <summary>
	/// While true, OnGUI shows only the message text and no inputs. Login sets it during requests
	/// and leaves it set after a ban or a success.
	/// </summary>
	public static bool lockForms = false;
	
	/// <summary>
	/// XP from the server and the only input that updateXPstats reads.
	/// </summary>
	public static int honorPoints = 0;	
	public static int initXP = 0;
	/// <summary>
	/// XP seen by the previous updateXPstats call. The value -1 makes the next call request a fresh
	/// rank.
	/// </summary>
	public static int updateXPstats_prevXP = -1;
		
	/// <summary>
	/// Shared statically so the static upgrade helpers can build PlayerPrefs keys from formLogin.
	/// </summary>
	public static string formLogin 	   = string.Empty;
	public static string formPassword  = string.Empty;
    	
	/// <summary>
	/// Account creation rejects passwords shorter than this, while sign-in only needs more than
	/// three characters.
	/// </summary>
	private int minPasswordLength = 5;
	
	public static string phpPath = "https://studio.example/games/" + Game.title + "/phpWP/";

	public static string phpChatPath = "http://studio.example/games/" + Game.title + "/phpWP/";	
	
	/// <summary>
	/// Relies on phpPath being initialised first, which the field declaration order above provides.
	/// </summary>
	public static string URL_reportPlayer    		= phpPath + "reportPlayer.php";
	
	
	public static string URL_playerUpdate    		= phpPath + "playerUpdate.php";
	public static string URL_getLeaders    			= phpPath + "getLeaders2.php";
	public static string URL_getRank				= phpPath + "getRank.php";
	public static string URL_playerSetCountryCode	= phpPath + "playerSetCountryCode.php";
		
	/// <summary>
	/// Posted as the hash field with every login request.
	/// </summary>
	public static string hash = "YOUR_LOGIN_HASH";
		
	public static string savedLogin = string.Empty;

	/// <summary>
	/// Progress figures derived from honorPoints by updateXPstats. curRank comes from UpdateRank
	/// instead.
	/// </summary>
	public static int curLevel=0;
	public static int curRank=0;
	public static int xp = 0;
	public static int xpNeeded = 0;
	public static int curMotorBucks=0;
	public static int totalMotorBucks=0;
	
	void Awake()
	{	
		g = FindObjectOfType(typeof(Game)) as Game;

		guiMode = "login";
		showWelcome();	
		
	
	}
	
	void showWelcome()
	{	
		// A stored savedLogin means an earlier sign-in in these PlayerPrefs, so the greeting uses
		// that name.
		if(PlayerPrefs.GetString("savedLogin").Length>0)
		{
			formText = "\nWelcome back, " + PlayerPrefs.GetString("savedLogin") + "!";			
		}
		else
		{
			formText = "\nWelcome to " + Game.title + " !";								
		}
		formText += "\nPlease Login or Create a New Account";
	}
	
	void OnGUI()
	{
		// Once logged in, the screen draws nothing. It only restarts the Photon connection when it
		// has dropped and no attempt is under way.
		if(logged)
		{
			
			if(!PhotonNetwork.connected
			  && PhotonNetwork.connectionState!=ConnectionState.Connecting) 
			{   
				PhotonNetwork.ConnectUsingSettings(Game.gameVersion);	
			}
			
			return;
		}		
	
		
		// Read before any control uses the event, so Return can submit the sign-in form just like
		// the button.
		bool enterPressed = Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Return;

		GUI.skin = customSkin;
		
		// The message box is centred one form-height below the form's top. For example, height 170
		// and yposCoef 0.5 on a 600-pixel screen place it at y 470, 56 pixels tall.
		Rect rect = new Rect((Screen.width-formTextWidth)/2, Screen.height * yposCoef + height, formTextWidth, height/3);		
		
		GUILayout.BeginArea(rect);				
		
		GUI.skin.textArea.alignment = TextAnchor.UpperCenter;
		GUILayout.TextArea(formText, GUILayout.Width(formTextWidth), GUILayout.Height(height/3));			
		
		GUILayout.EndArea();		

		// Without a connection the inputs stay hidden and a connection is requested every frame.
		// Once connected, the placeholder text is swapped back for the welcome.
		if(!PhotonNetwork.connected)
		{
			formText = "...Connecting...";			
			PhotonNetwork.ConnectUsingSettings(Game.gameVersion);	
			return;
		}
		else
		if(formText=="...Connecting...")
		{
			showWelcome();
		}

		if(lockForms)
		{
			return;
		}
				
		GUI.skin.textArea.alignment = TextAnchor.UpperLeft;
		
		GUILayout.BeginArea(new Rect( (Screen.width-width)/2, Screen.height*yposCoef, width, height));
		GUILayout.BeginVertical();
		
		switch (guiMode)
		{

		case "login":
			
			GUILayout.Space(20);

			GUILayout.BeginHorizontal();
			GUILayout.Label("Login ID:", GUILayout.Width(width/2));
			// Each frame the text is capped at 24 characters, then stripped of everything except
			// ASCII letters, digits and spaces.
			formLogin = GUILayout.TextArea(formLogin, 24);				
			formLogin = Regex.Replace(formLogin, "[^a-zA-Z0-9 ]", string.Empty);				
			// An emptied field is refilled from the saved login, so it can't stay blank while a
			// login is stored.
			if(formLogin.Length==0){
				formLogin = PlayerPrefs.GetString("savedLogin");
			}
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.Label("Password:", GUILayout.Width(width/2));	
			formPassword = GUILayout.PasswordField(formPassword, '*', 24);								
			formPassword = Regex.Replace(formPassword, "[^a-zA-Z0-9 ]", string.Empty);
			
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			if(GUILayout.Button("New Account", GUILayout.Width(width/2)))
			{
				guiMode = "newAccount";
				formText = "\nEnter a new Login and Password.";
			}					
		
			if(enterPressed || GUILayout.Button("Sign In"))
			{		
				// Sign-in needs at least four password characters before any request is sent.
				if(formPassword.ToCharArray().Length <= 3)
				{
					formText = "\nPlease enter your Password!";
				}
				else
				{	
					StartCoroutine(Login());			
				}
			}			
			GUILayout.EndHorizontal();

			// The guest option appears only while the password field is empty.
			if(formPassword.ToCharArray().Length == 0)
			{
				GUILayout.Space(20);
				
				if (GUILayout.Button("Play as Guest"))
				{
										
					honorPoints = 0;
					
					formLogin = string.Empty;
					lockForms = true;
					
					// Login then posts fixed Guest credentials, and the reply supplies the
					// identifier for the second login.
					isGuest = true;
					print("Play as Guest: Requesting IP from playerLogin3.php ...");								
					StartCoroutine(Login());				
				}
			}
			
			break;
				
		case "newAccount": 
			
		
			GUILayout.Space(10);
			
			GUILayout.BeginHorizontal();
			GUILayout.Label("Login ID:", GUILayout.Width(width/3));
			formLogin = GUILayout.TextArea(formLogin, 24);				
			formLogin = Regex.Replace(formLogin, "[^a-zA-Z0-9 ]", string.Empty);			
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.Label("Password:", GUILayout.Width(width/3));	
			formPassword = GUILayout.TextArea(formPassword, 24);				
			formPassword = Regex.Replace(formPassword, "[^a-zA-Z0-9 ]", string.Empty);			
			GUILayout.EndHorizontal();						
			
			
			GUILayout.Space(20);
			
			GUILayout.BeginHorizontal();
			if(GUILayout.Button("Cancel"))
			{		
				formText = "\nPlease Login or Create an Account";
				guiMode = "login";
			}
		
			if(GUILayout.Button("Create Account"))
			{						
				// New accounts need at least minPasswordLength characters, which is stricter than
				// the sign-in check.
				if(formPassword.ToCharArray().Length < minPasswordLength)
				{
					formText = "PROBLEM!\nPassword must be at least "+minPasswordLength+" characters!";
				}
				else
				{	
					StartCoroutine(Login());			
				}
			}			
			GUILayout.EndHorizontal();
				
			break;			
	
		}
		
		GUILayout.EndVertical();
		GUILayout.EndArea();

	}
	
	
	
	
	
	/// <summary>
	/// Posts the current form and turns the reply into a state change. Each restart it triggers,
	/// for the guest and identifier-account flows, also passes through the 8-second throttle below.
	/// </summary>
	IEnumerator Login()
	{							
		if(logged)
		{
			print("WARNING:  Already logged in!  (ABORT)");
			yield break;
		}
		
		lockForms = true;
		
		// A call made within 8 seconds of the last request re-checks once a second. For example, a
		// call at t=5 after a request at t=0 proceeds at about t=8.
		while(timeOfLastLoginAttempt>0 && Time.time-timeOfLastLoginAttempt<8)
		{
			print("WAITING FOR 8 SECONDS BEFORE CALLING ANOTHER LOGIN()...");		
			formText = "\n...Connecting...";						
			yield return new WaitForSeconds(1);
		}
		
		timeOfLastLoginAttempt = Time.time;
		
		print("ATTEMPTING LOGIN...");	
		formText = "\n...Connecting...";									
		
		WWWForm form = new WWWForm();		
		form.AddField("hash", hash);
		if(isGuest)
		{
			form.AddField("formLogin", "Guest");
			form.AddField("formPassword", "Guest");
		}
		else
		{
			form.AddField("formLogin", formLogin);			
			form.AddField("formPassword", formPassword);
		}
		form.AddField("guiMode", guiMode);
		
		www = new WWW(phpPath + "playerLogin2.php", form);		

		// Yields each frame until the request finishes or reports an error.
		while(!www.isDone && www.error==null)
		{							
			yield return null;
		}
		
		lockForms = false;

		print("www.text=" + www.text);					
		
		// A transport error or a dberror reply shows the generic failure text and leaves the form
		// unlocked.
		if(www.error!=null || www.text=="dberror" )
		{		
			print("www.error:" + www.error);					
			formText = "Cannot Connect! (Sorry)\nEmail support at: support@studio.example\nOr Play as a Guest!";	
		}
		else if(readSavedPlayerData(www.text))
		{				
			// Reaching here means the reply held at least two ~-separated fields, and
			// readSavedPlayerData has already loaded XP and, for guests, the identifier.
			if(!alreadyLoggedIn())
			{						
				// SAVE LOGIN
				if(loggedWithIP.Length==0)
				{
					// Only a typed login is remembered. Identifier sessions skip this.
					PlayerPrefs.SetString("savedLogin", formLogin);	
				}
			
				formText = "Welcome Back, " + PlayerPrefs.GetString("nickname") + "!";						
				formText += "\n\nConnecting...";							
							
				lockForms = true;

				yield return new WaitForSeconds(1);
				
				// First guest stage: the identifier becomes both login and password, and Login
				// restarts to sign in with it as a normal account.
				if(isGuest)
				{
					if(www.text.Length>=7) // at least 7 characters
					{
						formLogin = loggedWithIP;
						print("loggedWithIP=" + loggedWithIP);						
						
						formPassword = loggedWithIP;
						
						Game.login = loggedWithIP;
						isGuest = false;
						
						www.Dispose();
						StartCoroutine(Login());				

						yield break; // IMPORTANT!  ABORT!
					}
					else if(www.text=="banned")
					{
						formText = "PROBLEM!\nYou have been banned!\nContact: support@studio.example";
						isGuest = false;
						logged = false;
						loggedWithIP = string.Empty;
						lockForms = true;						
						yield break; // IMPORTANT!  ABORT!							
					}
					else
					{
						print("WARNING: www.text==" + www.text);						
						loggedWithIP=string.Empty;
					}
					
				}
				else
				{		
					// Account sign-in ends here, with Game.login taking the typed login.
					logged = true;			
					isGuest = false;
					Game.login = formLogin;
				}
				
				updateXPstats(); // (1) occurs after login
				
				StartCoroutine(savePlayerCountryCode());
				
				www.Dispose();
				yield break; // ABORT!
			}
			else
			{
				formText = "PROBLEM!\nYou are already logged in!\nIf this seems to be an error, contact:\nsupport@studio.example";					
				yield break;
			}
			
		}
		else
		{
			print("www.text=" + www.text);					
			
			// Replies without a ~ are status words. An unrecognised word leaves the Connecting
			// text showing with the form unlocked.
			switch(www.text)
			{
				case "banned":
					formText = "PROBLEM!\nYou have been banned!\nContact: support@studio.example";	
					isGuest = false;
					logged = false;
					loggedWithIP = string.Empty;	
					lockForms = true;						
					yield break; // IMPORTANT!  ABORT!						
				
				case "missingLoginOrPass":
					formText = "PROBLEM!\nYou must enter your Login and Password!";	
					break;
				case "wrongPassword":
					formText = "PROBLEM!\nYour Login or Password is wrong!";	
					break;
				case "noAccount":
					formText = "PROBLEM!\nWe cannot find that Login.\nHave you created an account?";
					break;
				// The server created an account for the identifier. Login restarts in sign-in mode
				// with formLogin and formPassword still holding that identifier.
				case "createdIPAccount":					
					guiMode = "login";
					isGuest = false;					
					www.Dispose();
					StartCoroutine(Login());				
					yield break;
				// New account: the login is saved and used as nickname and Photon player name, and
				// the session counts as logged in after a one-second pause.
				case "createdAccount":
					formText = "\nWelcome To " + Game.title + "!";						
					
					PlayerPrefs.SetString("savedLogin", formLogin);		
					honorPoints = 0;
					
					if(formLogin!=null && formLogin.Length>0)
					{					
						PlayerPrefs.SetString("nickname", formLogin);
						PhotonNetwork.playerName = formLogin;				
					}

					
					lockForms = true;

					yield return new WaitForSeconds(1);

					logged = true;		
					isGuest = false;
					
					updateXPstats(); // (2) occurs after login
					
					StartCoroutine(savePlayerCountryCode());					
										
					break;
				case "accountAlreadyExists":
					formText = "PROBLEM!\nThat Login ID already exists!\n(Please choose another)";					
					break;
			}

			www.Dispose();
		}
				
		// Only paths that finish without an earlier yield break reach this line.
		formPassword = string.Empty; // Prevent saving the Password (for security reasons)
			
	}
	
	
/// <summary>
/// Parses a reply of the form first~xp and returns false when there is no ~. Progress statics are
/// zeroed first, so a failed parse leaves them at zero. For "name~250", initXP and honorPoints
/// become 250 and the stats are refreshed.
/// </summary>
bool readSavedPlayerData(string  webdata)
{



		honorPoints = 0;

		xp = 0;		
		xpNeeded = 0;
		initXP = 0;		
		curRank = 0;
		Game.curRank = curRank;
		curLevel = 0;		
		Game.curPlayerLevel = curLevel;						
		updateXPstats_prevXP = -1;

		string[] values  = webdata.Split('~');
		
		if(values.Length>1) 
		{
			// STORE THE HONOR POINTS		
						
			if(values[0]!=null && values[0].Length>0)
			{
				// For guests, the first field is the session identifier.
				if(isGuest)
				{										
					loggedWithIP = values[0];
					print("IS GUEST!  loggedWithIP=" + loggedWithIP);					
				}
				
				// The login becomes the nickname only when no nickname is stored and the session
				// doesn't use an identifier.
				if(string.IsNullOrEmpty(PlayerPrefs.GetString("nickname")) && loggedWithIP.Length==0)
				{					
					PlayerPrefs.SetString("nickname", formLogin);
				}
					
				PhotonNetwork.playerName=PlayerPrefs.GetString("nickname");
			}
			else
			{
				if(formLogin!=null && formLogin.Length>0)
				{					
					if(string.IsNullOrEmpty(PlayerPrefs.GetString("nickname")) && loggedWithIP.Length==0)
					{					
						PlayerPrefs.SetString("nickname", formLogin);
					}
					// set login by default when nickname isn't set!
					PhotonNetwork.playerName=PlayerPrefs.GetString("nickname");
				}
				
				print("nickname data is missing!");				
			}


			
			
			
			
			
			if(values.Length>1 && values[1].Length>0) 
			{
				// A non-numeric second field makes int.Parse throw.
				initXP = int.Parse(values[1]);	
				honorPoints = initXP;
				updateXPstats(); //(3) Guest
				
			}
			else
			{
				initXP = 0;
				print("honorPoints data is missing! RESET initXP=" + initXP);
			}
			
		} // if(values.Length...)
		else
		{
			print("No Values found for:" + loggedWithIP);					
			print("webdata=" + webdata);							
			print("values.Length=" + values.Length);							
			return false;
		}


	

	return true; // Control for this function
	
}

	

	
public static bool alreadyLoggedIn()
{					
	// Outside the editor the room scan is skipped.
	if(!Application.isEditor)
		return false;
	
	// Each listed room's roomLogins property is a comma-separated list. Empty entries from stray
	// commas are skipped, and the rest are compared with formLogin.
	foreach(RoomInfo r in PhotonNetwork.GetRoomList())
	{					
		string roomLogins = (r.customProperties["roomLogins"] as string);
				
		if(roomLogins!=null)
		{				
			string[] logins = roomLogins.Split(",".ToCharArray());
			foreach(string l in logins)
			{								
				if(l==string.Empty)continue;
				
				if(l==formLogin)
				{
					print("alreadyLoggedIn!!!");					
				}
				
			}
			
		}			
	}
	

	return false;
}

	
	
	
	
	
	
	
public IEnumerator UpdateRank()
{			
		print("UpdateRank!!!");	

		// Posts the login to the rank script and expects a bare integer reply, which int.Parse
		// reads.
		int rank = 0;		
		
		WWWForm form = new WWWForm();
		
		form.AddField("loginName", formLogin);
		
		WWW www = new WWW(URL_getRank, form);
		

		while(!www.isDone && www.error==null)
		{							
        	yield return null;
		}

		if(www.error!=null || www.text=="dberror" )
		{						
			print(www.error);					
		}
		else	
		{	
			rank = int.Parse(www.text);
	
			www.Dispose();

			curRank = rank;
			Game.curRank = curRank;
			// Stores a scaled copy of the rank as well. For example, rank 100 gives floor(100 /
			// 13.123) = 7.
			Game.curRankEncrypt = (int)Mathf.Floor((float)(Game.curRank)/13.123f);
			
			print("phpLogin.curRank:" + rank);				
		}
}



	
/// <summary>
/// Recomputes XP target, level and upgrade budget from honorPoints, then passes the level to Game
/// and to the current player object.
/// </summary>
public static void updateXPstats()
{	


	
		print("updateXPstats(): honorPoints=" + honorPoints);				


		xp = honorPoints;
		
		xpNeeded = Game.calcXPNeededForNextLevel(xp);
		curLevel = Game.calcLevel(xp);
				
		// Rank is requested only when XP differs from the previous call, so repeated calls with
		// unchanged XP send nothing.
		if(honorPoints!=updateXPstats_prevXP)
		{						
		phpLogin phpLogin = GameObject.Find("Photon").GetComponent<phpLogin>();							
		if(phpLogin != null)
		{							
			phpLogin.StartCoroutine(phpLogin.UpdateRank());
		}
		}
		
		updateXPstats_prevXP = xp;
		
		// The budget grows with the triangular number of the level. For example, level 3 with
		// bucksPerLevel 10 gives 100 + 6 × 10 = 160.
		totalMotorBucks = 100 + ( Mathf.FloorToInt(curLevel*(curLevel+1)/2.0f) * Game.bucksPerLevel );
		
		curMotorBucks = 0;

	// Spending is counted only when a car is chosen. Otherwise curMotorBucks stays 0.
	if( Game.chosenCarNum > 0) 			
	{
		curMotorBucks = totalMotorBucks - getTotalBucksSpent();		

			
		// Overspending clears every purchased upgrade step for the chosen car.
		if( curMotorBucks < 0 )
		{
			resetCurUpgrades();			
		}
	}
	
	
	Game.curPlayerLevel = curLevel;
	// For example, level 5 gives floor(82 / 13.123) = 6.
	Game.curPlayerLevelEncrypt = (int)Mathf.Floor((float)(77+Game.curPlayerLevel)/13.123f);
				
	Game g =	FindObjectOfType(typeof(Game)) as Game;					
	if(g!=null && g.player!=null)
	{
		g.player.assignLevel(xp);
	}
	
}
	
	
/// <summary>
/// Sums what the chosen car's purchased steps cost across all upgrade slots. A missing key reads as
/// 0, so it adds nothing.
/// </summary>
public static int getTotalBucksSpent()
{
	
	int totalBucksSpent=0;
	
	for(int upgradeNum=1; upgradeNum<=Game.totalUpgrades; ++upgradeNum)
	{			
		string key = formLogin + "." + Game.chosenCarNum + "." + upgradeNum;						
		int baseUpgrade = Game.getBaseCarUpgrade(Game.chosenCarNum, upgradeNum);		
		int increase = PlayerPrefs.GetInt(key);
		int x = baseUpgrade + increase;
					
		// Charges costForUpgrade from base up to the step below the current level. For example,
		// base 2 with 3 purchased steps adds costForUpgrade(4), (3) and (2).
		for(int i=x; i>baseUpgrade; --i)
		{			
			totalBucksSpent += Game.costForUpgrade(i-1);			
		}
			
	}		
	
	return totalBucksSpent;	
}
	
	/// <summary>
	/// Zeroes the stored increases for this login and car, leaving each slot at its base level.
	/// </summary>
	public static void resetCurUpgrades()
	{
		for(int x=1; x<=Game.totalUpgrades; ++x)			
		{					
			string key = formLogin + "." + Game.chosenCarNum + "." + x;						
			PlayerPrefs.SetInt(key, 0);		
		}				
	}
	
	
	
	
	
	/// <summary>
	/// Runs updateXPstats first, so an overspent car is reset before its levels are read. The
	/// output is each slot's increase followed by a dot, such as 1.0.2. for three slots.
	/// </summary>
	public static string getUpgradesTxt()
	{
		string upgradesTxt = string.Empty;

		updateXPstats();
		
		for(int x=1; x<=Game.totalUpgrades; ++x)			
		{			
			string key = formLogin + "." + Game.chosenCarNum + "." + x;						
			upgradesTxt += PlayerPrefs.GetInt(key) +  ".";					
		}
		
		return upgradesTxt;
		
	}	
				
	/// <summary>
	/// Reverses getUpgradesTxt, and the empty field after the trailing dot is never read. Fewer
	/// than totalUpgrades numeric fields makes the indexing or int.Parse throw.
	/// </summary>
	public static int[] getUpgradesList(string upgradesTxt)
	{
		int[] playerCarUpgrades = new int[Game.totalUpgrades];
		
		for(int x=1; x<=Game.totalUpgrades; ++x)			
		{				
			string upgradeX = upgradesTxt.Split('.')[x-1];	
			playerCarUpgrades[x-1] = int.Parse(upgradeX);

		}
		
		return playerCarUpgrades;
		
	}	


	
	
	IEnumerator savePlayerCountryCode()
	{ 								
        	
		if(isGuest && loggedWithIP.Length==0) //  DIRTY LOGIC! HERE TO DETERMINE IF IS A TRUE GUEST (HASN'T LOGGED IN W/ FORM)
		{	
			yield break;			
		}			
		
		// Expects a two-letter code already stored under CountryCode. Any other length skips the
		// upload.
		string countryCodeTxt = PlayerPrefs.GetString("CountryCode").Trim();
		
		if(countryCodeTxt.Length!=2)
		{
			print("WARNING: countryCodeTxt:" + countryCodeTxt + " is missing.  (ABORT)" );			
			yield break;
		}


		WWWForm form = new WWWForm();				

		print("phpLogin.loggedWithIP=" + loggedWithIP);
		
		// Identifier sessions report under the identifier, and all others under the typed login.
		if(loggedWithIP.Length>0)
		{			
			form.AddField("login", loggedWithIP);
		}
		else
		{
			form.AddField("login", formLogin);
		}
		 
		form.AddField("countryCode", countryCodeTxt);					
		
		WWW www = new WWW(URL_playerSetCountryCode, form);
				

			
		// wait until the download is done
		while (!www.isDone && www.error==null) {
			// Re-checks every 0.3 seconds rather than every frame.
			yield return new WaitForSeconds(.3f);
		}
		
		// Any reply other than exactly success is only logged.
		if(www.error!=null || !www.text.Equals("success"))
		{		
			print("countryCode DB ERROR:" + www.error + ":" + www.text);					
		}
		www.Dispose();
			
}
	


	



}//end PhpLogin class
