/*
 * Answers the listed Facebook plugin methods with fixed response strings, each starting with the
 * method name followed by semicolon-separated fields. Any other method goes to the base
 * PluginManager.
 */
using UnityEngine;

public class FbPluginManager : PluginManager
{
	protected override string GetJavaObjectName()
	{
		return "FacebookPlugin";
	}

	protected override string InvokeWithOutput(string method, out string response, params string[] args)
	{
		// Each handled method sets response and returns null. getFriends lists id;name pairs,
		// getAppFriends lists only ids, and the action methods return just their own name.
		switch (method)
		{
		case "getUserInfo":
			response = "getUserInfo;100003139462836;Sample User1;sample.user@mail.example";
			break;
			
		case "getFriends":
			response = "getFriends;100003139462836;Sample User1;100003170833078;Sample User2;100003200403989;Sample User3;100002823272460;Test01;100002823272459;Test02;100002823272458;Test03;100002823272457;Test04;100002823272456;Test05;100002823272455;Test06;100002823272454;Test07;100002823272453;Test08;100002823272452;Test09;100002823272451;Test10";
			break;
			
		case "getAppFriends":
			response = "getAppFriends;100003139462836;100003170833078;100003200403989";
			break;
			
		case "post":
			response = "post";
			break;
			
		case "recommendApp":
			response = "recommendApp";
			break;
			
		case "inviteFriends":
			response = "inviteFriends";
			break;
			
		case "logout":
			response = "logout";
			break;
			
		case "login":
			response = "login";
			break;

		default:
			return base.InvokeWithOutput(method, out response);
		}
		return null;
	}
   	
}
