/*
 * Base for the data-holding context a menu works on; a factory creates subclasses keyed by
 * MyContextMenuContextTypeAttribute. A subclass receives an object array in Init, can validate it
 * with CheckParams, and fills m_dataSources, which controllers read through GetDataSource. Close
 * closes every data source and then empties the dictionary.
 */
using System;
using System.Collections.Generic;
using Medieval.GUI.ContextMenu.Attributes;
using VRage;
using VRage.Factory;
using VRage.ObjectBuilder;
using VRage.Utils;

namespace Medieval.GUI.ContextMenu
{
	[MyFactorable(typeof(MyObjectFactory<MyContextMenuContextTypeAttribute, MyContextMenuContext>))]
	public abstract class MyContextMenuContext
	{
		public abstract void Init(object[] contextParams);
		/// <summary>
		/// Holds the reason for the last failed CheckParams; CheckParams itself only returns false.
		/// </summary>
		protected string m_paramError;

		public virtual void Close()
		{
			foreach(var dataSource in m_dataSources)
			{
				dataSource.Value.Close();
			}
			m_dataSources.Clear();
		}

		public MyObjectBuilderType GetContextType()
		{
			var attributes = GetType().GetCustomAttributes(typeof(MyContextMenuContextTypeAttribute), false);
			// The context type is only defined when exactly one attribute of that type is applied
			// directly to the class.
			if (attributes.Length != 1)
				return MyObjectBuilderType.Invalid;
			return ((MyContextMenuContextTypeAttribute)attributes[0]).ObjectBuilderType;
		}

		public SourceType GetDataSource<SourceType>(MyStringId dataId) where SourceType : class, IMyContextMenuDataSource
		{
			IMyContextMenuDataSource dataSource;
			m_dataSources.TryGetValue(dataId, out dataSource);
			// This yields null both when the id is absent and when the source is of another type.
			return dataSource as SourceType;
		}

		protected bool CheckParams(object[] contextParams, params Type[] paramTypes)
		{
			if (contextParams.Length != paramTypes.Length)
				return SetParamError("The number of parameters to a context menu context was incorrect!");

			for (var i = 0; i < contextParams.Length; i++)
			{
				var param = contextParams[i];

				var targetType = paramTypes[i];

				var sourceType = param.GetType();

				// Types must match exactly, so passing a derived type where its base is listed
				// counts as a mismatch.
				if (sourceType != targetType)
					return SetParamError("Type of parameter to a context menu context does not match!");
			}

			return true;
		}

		private bool SetParamError(string error)
		{
			m_paramError = error;
			return false;
		}

		protected Dictionary<MyStringId, IMyContextMenuDataSource> m_dataSources = new Dictionary<MyStringId, IMyContextMenuDataSource>(MyStringId.Comparer);
	}
}
