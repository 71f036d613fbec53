using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Model
{
	/// <summary>
	/// Reads the levels from Resources/Levels: one line a level, comma separated: id, swap limit,
	/// best and good swap counts, then its fields. LevelNumber is the line number.
	/// </summary>
	public class GameMapModel : MonoBehaviour
	{
		[NonSerialized, HideInInspector] public GameLevelModel[] Levels;

		private void Awake ()
		{
			var asset = (TextAsset)Resources.Load ("Levels");
			var levels = new List<GameLevelModel> ();
			foreach (var line in asset.text.Split ('\n')) {
				var parts = line.Trim ().Split (',');
				if (parts.Length < 5)
					continue;
				var fields = new string[parts.Length - 4];
				Array.Copy (parts, 4, fields, 0, fields.Length);
				levels.Add (new GameLevelModel {
					LevelId = parts [0],
					LevelNumber = levels.Count + 1,
					SwapLimit = int.Parse (parts [1]),
					BestSwapCount = int.Parse (parts [2]),
					GoodSwapCount = int.Parse (parts [3]),
					Fields = fields
				});
			}
			Levels = levels.ToArray ();
		}
	}
}
