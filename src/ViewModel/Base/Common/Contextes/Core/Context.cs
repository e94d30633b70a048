/*
 * Resolves binding paths against a tree of view-model objects by walking fields with reflection,
 * and keeps per-context caches of named properties and commands. FindCommand, FindProperty and
 * FindCollection all hand off to ContextHelper.Find, which consumes one path segment per recursion
 * step and passes the last segment to a converter that turns the final node into a delegate, a
 * Property or a collection. Each VariableContext, Property or collection placeholder passed on the
 * way gets the binding added as a dependency. A null value in the middle of the path throws
 * NotFoundException instead of returning a default. Enable and Disable are forwarded to abstract
 * hooks that subclasses implement.
 */
using System.Collections.Generic;
using System.Linq;

using System.Reflection;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.ViewModel.Base.Common.Contextes.Core
{
	public abstract class Context : IBindingTargetCache, IContext
	{
		/// <summary>
		/// Created on the first RegisterProperty call; while it is null, TryGetProperty reports
		/// every name as missing.
		/// </summary>
		Dictionary<string, Property> _propertiesCache;
		/// <summary>
		/// Created on the first RegisterCommand call; while it is null, TryGetCommand reports every
		/// name as missing.
		/// </summary>
		Dictionary<string, System.Delegate> _commandCache;

		public abstract bool Enabled { get; }
		protected abstract void EnableImpl();
		protected abstract void DisableImpl();

		protected Context()
		{
		}
		
		void IContext.Enable()
		{
			EnableImpl();
		}

		void IContext.Disable()
		{
			DisableImpl();
		}

		void IBindingTargetCache.RegisterProperty(string name, Property value)
		{
			if (_propertiesCache == null) _propertiesCache = new Dictionary<string, Property>();
			// Uses the indexer, so registering a name twice replaces the earlier value instead of
			// throwing.
			_propertiesCache[name] = value;
		}

		void IBindingTargetCache.RegisterCommand(string name, System.Delegate value)
		{
			if (_commandCache == null) _commandCache = new Dictionary<string, System.Delegate>();
			_commandCache[name] = value;
		}

		bool IBindingTargetCache.TryGetProperty(string name, out Property value)
		{
			if (_propertiesCache == null)
			{
				value = null;
				return false;
			}

			return _propertiesCache.TryGetValue(name, out value);
		}

		bool IBindingTargetCache.TryGetCommand(string name, out System.Delegate value)
		{
			if (_commandCache == null)
			{
				value = null;
				return false;
			}

			return _commandCache.TryGetValue(name, out value);
		}

		public System.Delegate FindCommand(IBindingPath path, IBinding binding)
		{
			// Each call takes a fresh enumerator from the path, so the walk starts at the first
			// segment with this context as the root.
			return ContextHelper.Find(this, path.GetEnumerator(), binding, ContextHelper.NodeToDelegate);
		}

		public Property FindProperty(IBindingPath path, IBinding binding)
		{
			return ContextHelper.Find(this, path.GetEnumerator(), binding, ContextHelper.NodeToProperty);
		}

		public IContextCollection FindCollection(IBindingPath path, IBinding binding)
		{
			return ContextHelper.Find(this, path.GetEnumerator(), binding, ContextHelper.NodeToCollection);
		}
	}
		
	/// <summary>
	/// Helper for searching 
	/// </summary>
	/// <remarks>
	/// Core functions used for searching items by binding path
	/// </remarks>
	static class ContextHelper
	{
		/// <summary>
		/// Traverse through fields using the binding path enumerator.
		/// Use converter to find target leaf property.
		/// </summary>
		/// <typeparam name="T">Type of the target property or other object which is expected to find.</typeparam>
		/// <param name="node">Current object being traversed.</param>
		/// <param name="path">Binding path enumerator.</param>
		/// <param name="converter">Helper that find target property by name or index from value object</param>
		/// <returns>Found object, or default value if it was not found.</returns>
		/// <remarks>
		/// It also registers dependency when sub-object is VariableContext.
		/// Register binding to VariableContext when binding expression evaluation context is updated.
		/// </remarks>
		internal static T Find<T>(object node, IPathEnumerator path, IBinding binding, Converter<T> converter)
		{
			// Running out of segments before a leaf is reached, for example with an empty path,
			// yields default, which is null for all three converters used here.
			if (node == null || !path.MoveNext())
			{
				return default(T);
			}
				
			object value;
			string currentName = path.Current;
			int currentIndex = path.CurrentAsIndex;
			bool bindingAdded = false;

			// This check comes before the leaf test, so a numeric segment on a collection always
			// selects a placeholder. For "items.2.name", once "items" resolves to a collection,
			// "2" yields placeholder 2 and its BaseValue becomes the next node. If the index is
			// the last segment, the next call has no segment left and returns default.
			if (node is IContextCollection && currentIndex >= 0)
			{
				var ctxCollection = (IContextCollection) node;
				var variableCtx = ctxCollection.GetItemPlaceholder(currentIndex);
	
				variableCtx.AddBindingDependency(binding);
					
				bindingAdded = true;
					
				value = variableCtx.BaseValue;
			}
			else if (!path.CanMoveNext())
			{
				//Leaf node
				return converter(node, currentName);
			}
			else
			{
				// GetField(name) with no flags finds only public fields, while the converters also
				// search non-public ones. A missing field logs a warning and returns default.
				FieldInfo field = node.GetType().GetField(currentName);
				
				if (field == null)
				{
					Debug.LogWarning("Failed to get field '" + currentName + "' in " + node.GetType());
					return default(T);
				}

				object fieldValue = field.GetValue(node);
				
				//binding to VariableContext property
				if (fieldValue is VariableContext)
				{
					VariableContext model = fieldValue as VariableContext;
				    	
					model.AddBindingDependency(binding);
					    
					bindingAdded = true;
					    
					value = model.BaseValue;
				}
				else if (fieldValue is Property)
				{
					Property property = fieldValue as Property;
						
					property.AddBindingDependency(binding);
						
					bindingAdded = true;
						
					// A MultiProperty with a non-negative CurrentAsIndex returns the raw value at
					// that index. Any other Property returns its single raw value.
					if (property is MultiProperty && currentIndex >= 0)
					{
						value = ((MultiProperty)property).GetRawValue(currentIndex);
					}
					else
					{
						value = property.GetRawValue();
					}
				}
				else
				{
					value = fieldValue;
				}
			}
			
			// Throwing here separates a path broken in the middle from a leaf that was not found.
			// DependencyAdded reports only whether this step registered the binding.
			if (value == null)
			{
				throw new NotFoundException(bindingAdded);
			}
			
			// Recurses with the same enumerator, which has now advanced by one segment.
			return Find(value, path, binding, converter);
		}

		internal delegate T Converter<out T>(object node, string leafPropertyName);

		internal static System.Delegate NodeToDelegate(object node, string path)
		{
			if (node == null) return null;
				
			// Unlike the field walk, the method lookup includes non-public instance methods. An
			// overloaded name makes GetMethod throw AmbiguousMatchException.
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
				
			MethodInfo method = node.GetType().GetMethod(path, flags);
				
			if (method == null)
			{
				return null;
			}

			var methodParameters = method.GetParameters();
			int parametersLength = methodParameters.Length;
			System.Type delegateType;

			// The parameter count picks the delegate type. A method Buy(int id) gives
			// CommandArg<int>, two parameters give CommandArgs<,>, and any other count gives
			// Command.
			switch (parametersLength)
			{
				case 1:
					delegateType = typeof(CommandArg<>).MakeGenericType(methodParameters[0].ParameterType);
					break;
				case 2:
					delegateType = typeof(CommandArgs<,>).MakeGenericType(methodParameters[0].ParameterType, methodParameters[1].ParameterType);
					break;
				default:
					//supported max 2 args
					delegateType = typeof(Command);
					break;
			}

			// Binds the method to node as its instance target, so invoking the delegate calls it
			// on that object.
			return System.Delegate.CreateDelegate(delegateType, node, method);
		}
				
		internal static Property NodeToProperty(object node, string path)
		{
			if (node == null) return null;

			const BindingFlags flags = BindingFlags.Public
			                           | BindingFlags.NonPublic
			                           | BindingFlags.Instance;
				
			System.Type propertyType = typeof (Property);
				
			FieldInfo field = node.GetType().GetField(path, flags);
				
			if (field != null)
			{
				// A field that exists but is not Property-typed returns a NotFoundProperty that
				// wraps the field and the node. A missing field returns null.
				if (propertyType.IsAssignableFrom(field.FieldType) == false)
				{
					return new NotFoundProperty(field, node);
				}

				// A Property-typed field that holds null also gives null.
				return field.GetValue(node) as Property;
			}
			
			return null;
		}
				
		internal static IContextCollection NodeToCollection(object node, string path)
		{
			if (node == null) return null;

			var fieldType = typeof (IContextCollection);

			// Searches public fields only. A missing or non-collection field logs a warning that
			// shows "<EMPTY>" for an empty path and returns null.
			var nestedField = node.GetType().GetField(path);
			if(nestedField != null && fieldType.IsAssignableFrom(nestedField.FieldType))
			{
				return nestedField.GetValue(node) as IContextCollection;
			}

			UnityEngine.Debug.LogWarning(string.Format("Cannot bind Collection '{0}' in node '{1}'", string.IsNullOrEmpty(path) ? "<EMPTY>" : path, node));
			return null;
		}

		/// <summary>
		/// Looks only at public fields and returns null for a null node or a missing field.
		/// </summary>
		static object GetNestedFieldValue(object node, string name)
		{
			if (node == null)
			{
				return null;
			}

			FieldInfo field = node.GetType().GetField(name);

			if (field == null)
			{
				return null;
			}

			return field.GetValue(node);
		}
		
		public static IContext FindInnerContext(this IContext node, IBindingPath path, IBinding binding)
		{
			return FindInnerContext(node, path.GetEnumerator(), binding);
		}

		static IContext FindInnerContext(object node, IPathEnumerator path, IBinding binding)
		{
			// Unlike Find, this descends through every segment, including the last. It returns the
			// final node only if that node is an IContext. An empty segment stops the walk early.
			while (path.MoveNext())
			{
				string nodeName = path.Current;

				if (string.IsNullOrEmpty(nodeName))
				{
					break;
				}
				
				object nodeValue = GetNestedFieldValue(node, nodeName);
				if (nodeValue == null)
				{
					// The index is tried only after the name lookup fails, so a field whose name
					// looks like a number takes precedence over a collection item.
					var idx = path.CurrentAsIndex;
					if (idx >= 0)
					{
						var col = node as IContextCollection;
						if (col != null)
						{
							nodeValue = col.GetItemPlaceholder(idx);
						}
					}
				}
				
				var ctxNodeValue = nodeValue as VariableContext;
				if (ctxNodeValue != null)
				{
					ctxNodeValue.AddBindingDependency(binding);
					nodeValue = ctxNodeValue.BaseValue;
				}
				
				// A null value is carried forward. Every later lookup then returns null, so the
				// result is null.
				node = nodeValue;
			}

			return node as IContext;
		}

		/// <summary>
		/// DependencyAdded lets a caller know whether the failing step had already registered the
		/// binding.
		/// </summary>
		public class NotFoundException : System.Exception
		{
			public NotFoundException(bool dependencyAdded)
			{
				this.DependencyAdded = dependencyAdded;
			}
			
			public bool DependencyAdded { get; private set; }
		}
		
		public delegate void NotFoundDelegate();
	}
}
