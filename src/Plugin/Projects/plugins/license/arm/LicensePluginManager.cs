/*
 * Runs a signed license check through the native LicenseForwarder plugin and broadcasts
 * LicenseGrant or LicenseDenial with the outcome. StartLicensing loads the RSA key and the
 * encrypted retry count and last-success time, then calls Init; the "init" callback triggers
 * CheckLicense, which sends a random nonce. The "data" callback goes to HandleServerResponse,
 * which checks the signature, nonce, package and version before ProcessLicenseState decides.
 * Failures and the 30-second timeout become Retry, which grants while the count is below
 * MaxRetries and the last success lies within 168 hours, and denies otherwise.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using App.Globals;
using AppControl;
using Configuration;
using UnityEngine;

/// <summary>
/// This class handles the communication to the native LicenseForwarder plugin.
/// </summary>
public class LicensePluginManager : PluginManager
{
	/// <summary>
	/// Broadcast on denial. IsTransient is false only when the server answered NotLicensed; the
	/// Retry path and invalid states set it true.
	/// </summary>
	public class LicenseDenial
	{
		public bool IsTransient;
	}

	public class LicenseGrant
	{
	}

	/// <summary>
	/// Codes 0 to 2 arrive signed and are verified in HandleServerResponse. The other codes are
	/// acted on without a signature check.
	/// </summary>
	public enum ResponseCode
	{
		Licensed = 0,
		NotLicensed = 1,
		LicensedOldKey = 2,
		ServerFailure = 4,
		QuotaExceeded = 5,
		ErrorContactingServer = 257,
		InvalidPackageName = 258,
		UserIdMismatch = 259,
		NotMarketManaged = 3
	}

	public enum LicenseState
	{
		Licensed = 0,
		NotLicensed = 1,
		Retry = 2
	}

	protected class LicenseResponse
	{
		public ResponseCode Code;
		public int Nonce;
		public string PackageName;
		public string VersionCode;
		public long Timestamp;
		public string UserIdentifier;
		public string ExtraData;
	}

	/// <summary>
	/// Equals int.MaxValue, so the limit is reached only when the count is set to it, as
	/// StartLicensing and the NotLicensed path do. Retry increments stop one below it and cannot
	/// overflow.
	/// </summary>
	private const int MaxRetries = 2147483647;

	/// <summary>
	/// 168 hours is seven days. A Retry grants only while lastCheckTime plus this is still in the
	/// future.
	/// </summary>
	private const int GracePeriodHours = 168;

	private const double TimeoutSeconds = 30;

	/// <summary>
	/// Set while a request is outstanding and cleared by both grant and deny, so a second
	/// CheckLicense in the meantime is ignored.
	/// </summary>
	private bool checkInProgress;

	private bool initialized;

	private byte[] publicExponent;

	private byte[] publicModulus;

	private LicenseState currentState;

	private int nonce;

	/// <summary>
	/// Time of the last Licensed result, stored encrypted; the grace window is measured from here.
	/// </summary>
	private DateTime lastCheckTime;

	private string packageName;

	private RandomNumberGenerator random;

	private int retryCount;

	private CoroutineRepeater timer;

	/// <summary>
	/// Keyed by the version code given to StartLicensing, so it must exist before any SetRetryCount
	/// or SaveTimestamp call.
	/// </summary>
	private ByteCipher prefsCipher;

	private string storageKey;

	private string serverVersionCode;

	private const string RetriesPrefKey = "licenseMaxRetries";

	private const string TimestampPrefKey = "licenseTimestamp";

	protected override string GetJavaObjectName()
	{
		return "LicenseForwarder";
	}

	public LicensePluginManager()
	{
		random = RandomNumberGenerator.Create();
		timer = new CoroutineRepeater();
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		timer.Update();
	}

	protected void Callback(string message)
	{
		// A null or empty message leaves ReturnValues as it was after the previous callback.
		if (!string.IsNullOrEmpty(message))
		{
			ReturnValues = message.Split(';');
		}
		if (ReturnValues.Length > 0)
		{
			switch (ReturnValues[0])
			{
			case "init":
				Global.LogCategoryMessage(LogCat.PLUGINS, "got init callback, performing license check", null);
				serverVersionCode = ReturnValues[1];
				initialized = true;
				CheckLicense(false);
				break;
			case "data":
				int result;
				// The fields are code, signed data and signature. A non-numeric code parses as 0,
				// which is ResponseCode.Licensed, and such a response still needs a valid
				// signature.
				int.TryParse(ReturnValues[1], out result);
				HandleServerResponse((ResponseCode)result, ReturnValues[2], ReturnValues[3]);
				break;
			case "error":
				ProcessLicenseState(LicenseState.Retry);
				break;
			}
		}
		else
		{
			Global.LogWarningCategory(LogCat.PLUGINS, "empty callback", null);
		}
	}

	public void CheckLicense(bool licensed)
	{
		// A true argument skips the native check and grants at once. StartLicensing uses this in
		// the editor.
		if (licensed)
		{
			Global.LogCategoryMessage(LogCat.PLUGINS, "36", null);
			ProcessLicenseState(LicenseState.Licensed);
			return;
		}
		if (checkInProgress)
		{
			Global.LogCategoryMessage(LogCat.PLUGINS, "License check in progress", null);
			return;
		}
		checkInProgress = true;
		// The timeout is armed before the request, as it also is before Init, so a missing reply
		// turns into Retry after 30 seconds.
		timer.DelayedCall(OnLicenseTimeout, TimeoutSeconds);
		if (initialized)
		{
			byte[] nonceBytes = new byte[4];
			random.GetBytes(nonceBytes);
			// Masking the sign bit keeps the nonce in the range 0 to int.MaxValue. For bytes FF FF
			// FF FF, ToInt32 gives -1 and the mask gives 2147483647.
			nonce = BitConverter.ToInt32(nonceBytes, 0) & int.MaxValue;
			Invoke("CheckLicense", nonce.ToString());
		}
		else
		{
			Global.LogErrorCategory(LogCat.PLUGINS, "37", null);
			// No request is sent until the init callback has arrived; the Retry path decides on
			// the grace window alone.
			ProcessLicenseState(LicenseState.Retry);
		}
	}

	/// <summary>
	/// The decoded key must be at least 289 bytes long. The modulus is the 256 bytes starting at
	/// offset 33 and the exponent is the last 3 bytes, and shorter input throws.
	/// </summary>
	protected void LoadPublicKey(string key)
	{
		byte[] keyBytes = Convert.FromBase64String(key);
		publicModulus = new byte[256];
		publicExponent = new byte[3];
		for (int i = 0; i < 256; i++)
		{
			publicModulus[i] = keyBytes[i + 33];
		}
		for (int j = 0; j < publicExponent.Length; j++)
		{
			publicExponent[j] = keyBytes[keyBytes.Length - publicExponent.Length + j];
		}
	}

	/// <summary>
	/// Every validation failure in HandleServerResponse funnels here and is treated as Retry, not
	/// as a denial.
	/// </summary>
	protected void HasReturnValues()
	{
		ProcessLicenseState(LicenseState.Retry);
	}

	protected void ProcessLicenseState(LicenseState licenseResponse)
	{
		switch (licenseResponse)
		{
		case LicenseState.Licensed:
			// Success zeroes the retry count and stamps the current time, which restarts the
			// 168-hour grace window.
			SetRetryCount(0);
			SaveTimestamp();
			if (currentState != LicenseState.Licensed)
			{
				Global.LogCategoryMessage(LogCat.PLUGINS, "sending 'licensed' upon server response 'licensed'", null);
				currentState = LicenseState.Licensed;
			}
			LogReturnValues();
			break;
		case LicenseState.Retry:
			// Example: with the last success 100 hours ago and a count of 3, this grants and
			// stores a count of 4. At 200 hours ago, or with the count at MaxRetries, it denies as
			// transient.
			if (retryCount < MaxRetries && lastCheckTime.AddHours(GracePeriodHours) > DateTime.UtcNow)
			{
				SetRetryCount(retryCount + 1);
				if (currentState != LicenseState.Licensed)
				{
					Global.LogCategoryMessage(LogCat.PLUGINS, "sending 'licensed' upon server response 'retry'", null);
					currentState = LicenseState.Licensed;
				}
				LogReturnValues();
			}
			else
			{
				Global.LogCategoryMessage(LogCat.PLUGINS, "38", null);
				currentState = LicenseState.NotLicensed;
				DenyLicense(true);
			}
			break;
		case LicenseState.NotLicensed:
			currentState = LicenseState.NotLicensed;
			// Storing MaxRetries makes every later Retry deny until a Licensed result resets the
			// count.
			SetRetryCount(MaxRetries);
			Global.LogCategoryMessage(LogCat.PLUGINS, "39", null);
			DenyLicense(false);
			break;
		default:
			Global.LogErrorCategory(LogCat.PLUGINS, "invalid license response " + licenseResponse, null);
			DenyLicense(true);
			break;
		}
	}

	protected void LogBytes(byte[] bytes)
	{
		string str = string.Empty;
		byte[] array = bytes;
		// Bytes are joined as lowercase two-digit hex with no separator, so {0x0A, 0xFF} logs
		// "0aff".
		Global.LogMessage(string.Join(str, Array.ConvertAll<byte, string>(array, ToHex)), null);
	}

	public void StartLicensing(string pkgName, string versionCode, string licencseKey)
	{
		packageName = pkgName;
		nonce = 0;
		serverVersionCode = string.Empty;
		storageKey = versionCode;
		LoadPublicKey(licencseKey);
		prefsCipher = new ByteCipher(Encoding.ASCII.GetBytes(storageKey));
		// These defaults make a Retry deny, because the count is at the limit and the time is
		// exactly 168 hours back. LoadRetries and LoadTimestamp replace them only when a stored
		// value decrypts and parses.
		retryCount = MaxRetries;
		lastCheckTime = DateTime.UtcNow.AddHours(-GracePeriodHours);
		bool isEditor = Application.isEditor;
		if (isEditor)
		{
			initialized = true;
			CheckLicense(isEditor);
		}
		else
		{
			LoadRetries();
			LoadTimestamp();
			Global.LogCategoryMessage(LogCat.PLUGINS, "initializing " + retryCount + ", " + lastCheckTime + ", " + versionCode, null);
			timer.DelayedCall(OnLicenseTimeout, TimeoutSeconds);
			Invoke("Init", pkgName);
		}
	}

	protected LicenseResponse ParseResponse(string response)
	{
		// Signed data holds the pipe-separated fields code|nonce|package|version|user|timestamp,
		// optionally followed by a colon and extra data. ExtraData is kept only when there is
		// exactly one colon.
		string[] array = response.Split(':');
		if (array.Length == 0)
		{
			Global.LogErrorMessage("blank response", null);
			return null;
		}
		string[] array2 = array[0].Split('|');
		if (array2.Length < 6)
		{
			Global.LogErrorMessage("wrong number of fields in response data", null);
			return null;
		}
		LicenseResponse responseData = new LicenseResponse();
		int result;
		int.TryParse(array2[0], out result);
		responseData.Code = (ResponseCode)result;
		int.TryParse(array2[1], out responseData.Nonce);
		responseData.PackageName = array2[2];
		responseData.VersionCode = array2[3];
		responseData.UserIdentifier = array2[4];
		long.TryParse(array2[5], out responseData.Timestamp);
		if (array.Length == 2)
		{
			responseData.ExtraData = array[1];
		}
		return responseData;
	}

	protected void LogReturnValues()
	{
		// Broadcasts the grant, then clears the in-progress flag and resets the timer that holds
		// the timeout.
		GameMessage.Broadcast(new LicenseGrant(), true);
		checkInProgress = false;
		timer.Reset();
	}

	protected void DenyLicense(bool isTransient = true)
	{
		LicenseDenial message = new LicenseDenial();
		message.IsTransient = isTransient;
		GameMessage.Broadcast(message, true);
		checkInProgress = false;
		timer.Reset();
	}

	protected void SetRetryCount(int newMaxRetries)
	{
		SavePref(RetriesPrefKey, newMaxRetries.ToString());
		retryCount = newMaxRetries;
	}

	public void OnLicenseTimeout()
	{
		Global.LogCategoryMessage(LogCat.PLUGINS, "license check timeout", null);
		timer.Reset();
		ProcessLicenseState(LicenseState.Retry);
	}

	protected void HandleServerResponse(ResponseCode responseCode, string signedData, string signature)
	{
		// Only these three codes carry signed data. Each check below runs in order, sends a
		// failure to Retry and returns before the code is acted on.
		if (responseCode == ResponseCode.Licensed || responseCode == ResponseCode.NotLicensed || responseCode == ResponseCode.LicensedOldKey)
		{
			if (!VerifySignature(signedData, signature))
			{
				Global.LogErrorMessage("40", null);
				HasReturnValues();
				return;
			}
			LicenseResponse responseData = ParseResponse(signedData);
			if (responseData == null)
			{
				Global.LogErrorMessage("could not parse response", null);
				HasReturnValues();
				return;
			}
			if (responseData.Code != responseCode)
			{
				Global.LogErrorMessage("response codes do not match, " + responseData.Code + " != " + responseCode, null);
				HasReturnValues();
				return;
			}
			if (responseData.Nonce != nonce)
			{
				Global.LogErrorMessage("nonce does not match", null);
				HasReturnValues();
				return;
			}
			if (!responseData.PackageName.Equals(packageName))
			{
				Global.LogErrorMessage("package name does not match", null);
				HasReturnValues();
				return;
			}
			if (!responseData.VersionCode.Equals(serverVersionCode))
			{
				Global.LogErrorMessage("version codes do not match, " + responseData.VersionCode + " != " + serverVersionCode, null);
				HasReturnValues();
				return;
			}
			if (string.IsNullOrEmpty(responseData.UserIdentifier))
			{
				Global.LogErrorMessage("user identifier is empty", null);
				HasReturnValues();
				return;
			}
		}
		switch (responseCode)
		{
		case ResponseCode.Licensed:
		case ResponseCode.LicensedOldKey:
			Global.LogMessage("licensed", null);
			ProcessLicenseState(LicenseState.Licensed);
			break;
		case ResponseCode.NotLicensed:
			Global.LogMessage("not licensed", null);
			ProcessLicenseState(LicenseState.NotLicensed);
			break;
		case ResponseCode.ErrorContactingServer:
			Global.LogErrorMessage("error contacting licensing server", null);
			ProcessLicenseState(LicenseState.Retry);
			break;
		case ResponseCode.ServerFailure:
			Global.LogErrorMessage("an error has occured on the licensing server", null);
			ProcessLicenseState(LicenseState.Retry);
			break;
		case ResponseCode.QuotaExceeded:
			Global.LogErrorMessage("41", null);
			ProcessLicenseState(LicenseState.Retry);
			break;
		case ResponseCode.InvalidPackageName:
			Global.LogErrorMessage("invalid package name", null);
			HasReturnValues();
			break;
		case ResponseCode.UserIdMismatch:
			Global.LogErrorMessage("user identifier not matching", null);
			HasReturnValues();
			break;
		case ResponseCode.NotMarketManaged:
			Global.LogErrorMessage("application is not market managed", null);
			HasReturnValues();
			break;
		default:
			Global.LogErrorMessage("unknown response code for license check", null);
			HasReturnValues();
			break;
		}
	}

	protected bool VerifySignature(string signedData, string signature)
	{
		Sha1Hash sha1 = new Sha1Hash();
		// The SHA-1 of the signed data's UTF-8 bytes must equal the last 20 bytes of the RSA
		// public-key output of the Base64-decoded signature.
		byte[] array = sha1.ComputeHash(Encoding.UTF8.GetBytes(signedData));
		byte[] inArray = Convert.FromBase64String(signature);
		RsaCipher cipher = new RsaCipher(new BigNumber(publicExponent), new BigNumber(publicModulus), false);
		byte[] dataBuffer = new byte[cipher.GetOutputSize()];
		cipher.ProcessBlock(inArray, 0, dataBuffer, 0);
		bool result = true;
		for (int i = 0; i < array.Length; i++)
		{
			// The AND is accumulated over every byte, so the loop does not stop at the first
			// mismatch.
			result = (result && array[i] == dataBuffer[dataBuffer.Length - array.Length + i]);
		}
		return result;
	}

	private string LoadPref(string key)
	{
		// A missing key, an empty value, or a Base64 or decryption error each give an empty
		// string, which the TryParse callers treat as no stored value.
		if (!PlayerPrefs.HasKey(key))
		{
			Global.LogMessage("readEncryptedPref, key " + key + " not found", null);
			return string.Empty;
		}
		string @string = PlayerPrefs.GetString(key, string.Empty);
		if (string.IsNullOrEmpty(@string))
		{
			Global.LogMessage("readEncryptedPref (" + key + "): value is empty", null);
			return string.Empty;
		}
		string s;
		try
		{
			byte[] decrypted = prefsCipher.Decrypt(Convert.FromBase64String(@string), 0);
			s = Encoding.UTF8.GetString(decrypted);
		}
		catch (Exception)
		{
			Global.LogMessage("readEncryptedPref (" + key + "): decoding error", null);
			s = string.Empty;
		}
		return s;
	}

	private void LoadRetries()
	{
		int maxRetries;
		if (Int32.TryParse(LoadPref(RetriesPrefKey), out maxRetries))
		{
			retryCount = maxRetries;
		}
	}

	private void LoadTimestamp()
	{
		DateTime result;
		if (DateTime.TryParse(LoadPref(TimestampPrefKey), out result))
		{
			lastCheckTime = result;
		}
	}

	private void SavePref(string key, string val)
	{
		// The value is UTF-8 encoded, encrypted and stored as Base64, then read back to confirm; a
		// mismatch only logs an error.
		PlayerPrefs.DeleteKey(key);
		byte[] b = Encoding.UTF8.GetBytes(val);
		byte[] inArray = prefsCipher.Encrypt(b, 0);
		string text = Convert.ToBase64String(inArray);
		PlayerPrefs.SetString(key, text);
		if (!PlayerPrefs.GetString(key).Equals(text))
		{
			Global.LogErrorMessage("error, could not write player prefs value for " + key, null);
		}
	}

	private void SaveTimestamp()
	{
		lastCheckTime = DateTime.UtcNow;
		SavePref(TimestampPrefKey, lastCheckTime.ToString());
	}

	private static string ToHex(byte value)
	{
		return value.ToString("x2");
	}
}
