// Stand-in for Unity's UI API (not Unity): the UI components the game reads and writes, and UnityEvent.
namespace UnityEngine.Events {
	public delegate void UnityAction();

	public class UnityEvent {
		UnityAction listeners;
		public void AddListener(UnityAction call) => listeners += call;
		public void Invoke() => listeners?.Invoke();
	}
}

namespace UnityEngine.UI {
	public class Text : MonoBehaviour {
		public string text;
	}

	public class Button : MonoBehaviour {
		public Events.UnityEvent onClick = new();
	}

	public class InputField : MonoBehaviour {
		public string text;
	}

	public class Scrollbar : MonoBehaviour {
		public float value;
	}

	public class Image : MonoBehaviour {
		public enum Type { Simple, Sliced, Tiled, Filled }
		public Sprite sprite;
		public Type type;
	}
}
