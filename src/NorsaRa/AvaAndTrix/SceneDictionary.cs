/*
 * Serializable pair that links a spreadsheet number to a Unity object reference.
 */
using System;
using UnityEngine;

namespace NorsaRa.AvaAndTrix
{
	[Serializable]
	public struct SceneDictionary
	{
		[SerializeField]
		public int SpreadsheetNum;
		
		[SerializeField]
		public UnityEngine.Object scene;
	}
}
