// A plain stand-in for Unity's UI and event system, written for this project: an image holds a sprite and a
// colour and nothing is drawn; a click on an EventTrigger runs its PointerClick entries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
	public class Image : MonoBehaviour
	{
		public Sprite sprite;
		public Color color = Color.white;
	}
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData { }

	/// <summary>
	/// Only PointerClick exists here; Unity's EventTriggerType has many more values.
	/// </summary>
	public enum EventTriggerType { PointerClick }

	public class EventTrigger : MonoBehaviour
	{
		public List<Entry> triggers = new List<Entry>();

		public class Entry
		{
			public EventTriggerType eventID;
			public TriggerEvent callback = new TriggerEvent();
		}

		public class TriggerEvent
		{
			readonly List<Action<BaseEventData>> listeners = new List<Action<BaseEventData>>();
			public void AddListener(Action<BaseEventData> call) => listeners.Add(call);
			public void Invoke(BaseEventData data) => listeners.ToList().ForEach(call => call(data));
		}

		public void OnPointerClick(BaseEventData data)
		{
			foreach (Entry entry in triggers.Where(e => e.eventID == EventTriggerType.PointerClick).ToList())
				entry.callback.Invoke(data);
		}
	}
}
