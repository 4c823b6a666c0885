/*
 * Serializable list, edited in the Inspector, that maps movement metric ids to icon sprites, with
 * lookup and duplicate reporting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
	[Serializable]
	public class MovementIcons
	{
		[Serializable]
		public class Entry
		{
			[SerializeField]
			private Metrics.MetricID _movement;

			[SerializeField]
			private Sprite _icon;

			public Metrics.MetricID Movement => _movement;

			public Sprite Icon => _icon;

			public Entry()
			{
			}

			public Entry(Metrics.MetricID movement, Sprite icon)
			{
				_movement = movement;
				_icon = icon;
			}
		}

		[Tooltip("One entry per movement. A movement with no entry draws no icon rather than borrowing its neighbour's.")]
		[SerializeField]
		private List<Entry> _icons = new List<Entry>();

		public MovementIcons()
		{
		}

		public MovementIcons(params Entry[] icons)
		{
			_icons = new List<Entry>(icons);
		}

		public Sprite For(Metrics.MetricID movement)
		{
			// The first matching entry wins and null entries are skipped. A movement with no entry
			// gives null.
			foreach (Entry icon in _icons)
			{
				if (icon != null && icon.Movement == movement)
				{
					return icon.Icon;
				}
			}
			return null;
		}

		/// <summary>
		/// A lazy iterator that yields an id once for each repeat beyond its first, so an id listed
		/// three times is yielded twice.
		/// </summary>
		public IEnumerable<Metrics.MetricID> Duplicates()
		{
			HashSet<Metrics.MetricID> seen = new HashSet<Metrics.MetricID>();
			foreach (Entry icon in _icons)
			{
				if (icon != null && !seen.Add(icon.Movement))
				{
					yield return icon.Movement;
				}
			}
		}
	}
}
