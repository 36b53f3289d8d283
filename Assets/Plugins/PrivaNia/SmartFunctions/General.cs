/*
 * Static helpers for IMGUI hover checks, opening URLs, gathering components through a hierarchy,
 * deferring an action by one frame and a loose email shape check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;
using System.Linq;

namespace Lanneza
{
public class General
{
	private static Regex spaceRegex = new Regex(@"\s");

	public static void CheckChildHover(Rect buttonRect, Rect groupRect, ref bool hover)
	{
		Rect rect = buttonRect;
		rect.x += groupRect.x;
		rect.y += groupRect.y;
		if (!hover && rect.Contains(InputTracker.posGUI) && GUI.enabled) {
			hover = true;
		}
	}

	public static void OpenURL(string url, string title, bool newWindow = true)
	{
		// Every whitespace character, including tabs and newlines, is replaced with %20 before the
		// URL is opened.
		Application.OpenURL(spaceRegex.Replace(url, @"%20"));
	}

	/// <summary>
	/// Depth-first: components from the descendants are added before the parent's own, so the
	/// parent's match comes last in the list.
	/// </summary>
	public static List<T> GetAllClassesInChilds<T>(Transform parent) where T : class
	{
		List<T> list = new List<T>();
		Transform t = parent;
		foreach (Transform t2 in parent) {
			list.AddRange(GetAllClassesInChilds<T>(t2));
		}
		T t3 = t.GetComponent(typeof(T)) as T;
		if (t3 != null) {
			list.Add(t3);
		}
		return list;
	}

	/// <summary>
	/// An inactive object cannot run coroutines, so Master.Instance runs the one-frame delay
	/// instead.
	/// </summary>
	public static void NextFrame(MonoBehaviour script, Action action)
	{
		if (script.gameObject.activeInHierarchy) {
			script.StartCoroutine(_NextFrame(action));
		}
		else {
			Master.Instance.StartCoroutine(_NextFrame(action));
		}
	}

	static IEnumerator _NextFrame(Action action)
	{
		yield return null;
		if (action != null) {
			action();
		}
	}

	public static bool ValidateEmail(String email)
	{
		Match match = Regex.Match(email, @"^[^@]+@[^@]+\.[^@]+$", 
		                          RegexOptions.IgnoreCase);
		return match.Success;
	}
}
}
