/*
 * Base for game objects: shared text and image fields, an instance id from a static counter, and a
 * component table keyed by type. AddComponent builds a component with its parameterless
 * constructor, sets its Owner to this object and stores it under the given type. GetComponent
 * finds it only under that exact type.
 */
using System;
using System.Collections.Generic;

namespace DarkQuestSilverlight
{
	/// <summary>
	/// Game objects base. Baseline functionality.
	/// </summary>
	public class GameObject
	{
		public static uint InstanceIdCounter = 1;
		public string Id;
		public string Name;
		public string DisplayName;
		public string Description;
		public string Image;
		public string ImageGrayed;
		/// <summary>
		/// Each new object takes the counter's value and then increments it, so ids start at 1 in
		/// creation order.
		/// </summary>
		public uint InstanceId = InstanceIdCounter++;
		Dictionary<Type,GameObjectComponent> Components = new Dictionary<Type,GameObjectComponent>();

		public GameObject()
		{
			
		}

		public T AddComponent<T>()
		{
			var newComponent = Activator.CreateInstance<T>();
			var newComponentAsGameObjectComponent = newComponent as GameObjectComponent;
			newComponentAsGameObjectComponent.Owner = this;
			// T must derive from GameObjectComponent, or the Owner assignment throws; adding a
			// second component of the same type throws from Dictionary.Add.
			Components.Add(typeof(T), newComponentAsGameObjectComponent);
			return newComponent;
		}

		public object AddComponent(Type type)
		{
			var newComponent = Activator.CreateInstance(type);
			var newComponentAsGameObjectComponent = newComponent as GameObjectComponent;
			newComponentAsGameObjectComponent.Owner = this;
			Components.Add(type, newComponentAsGameObjectComponent);
			return newComponent;
		}

		public T GetComponent<T>() where T : GameObjectComponent
		{
			GameObjectComponent component = null;
			if (Components.TryGetValue(typeof(T), out component))
				return (T)component;
			// Returns null when nothing was added under exactly this type; a component added under
			// a subclass type is not found.
			return null;
		}
	}
}
