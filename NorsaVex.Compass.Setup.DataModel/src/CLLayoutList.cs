/*
 * Keeps at most one layout per supported type (SMM, property, view) and finds each one by its
 * exact runtime type.
 */
namespace NorsaVex.Compass.Setup.DataModel
{
	public class CLLayoutList : CLListBase
	{
		public CLLayoutList()
		{
			Initialize();
		}

		public CLLayoutList(IOwner owner)
			: base(owner)
		{
			Initialize();
		}

		private void Initialize()
		{
		}

		/// <summary>
		/// Does nothing if a layout of that type exists; otherwise adds a default one. Any other
		/// type throws.
		/// </summary>
		public virtual void InitLayout(System.Type layoutType)
		{
			CLLayoutBase layout = GetLayout(layoutType);
			if (layout != null)
				return;
			if (layoutType == typeof(CLSMMLayout))
			{
				layout = new CLSMMLayout();
			}
			else if (layoutType == typeof(CLPropertyLayout))
			{
				layout = new CLPropertyLayout();
			}
			else if (layoutType == typeof(CLViewLayout))
			{
				layout = new CLViewLayout();
			}
			else
			{
				throw new System.Exception("Unknown type: " + layoutType);
			}
			Add(layout);
		}

		/// <summary>
		/// Compares exact types, so a subclass instance does not match its base type.
		/// </summary>
		private CLLayoutBase GetLayout(System.Type layoutType)
		{
			foreach (IMember layout in this)
			{
				if (layout != null && layout.GetType() == layoutType)
					return layout as CLLayoutBase;
			}
			return null;
		}

		public virtual CLPropertyLayout PropertyLayout
		{
			get { return GetLayout(typeof(CLPropertyLayout)) as CLPropertyLayout; }
		}

		public virtual CLViewLayout ViewLayout
		{
			get { return GetLayout(typeof(CLViewLayout)) as CLViewLayout; }
		}

		public virtual CLSMMLayout SMMLayout
		{
			get { return GetLayout(typeof(CLSMMLayout)) as CLSMMLayout; }
		}

		/// <summary>
		/// True for an empty list and whenever no layout has a non-empty grid size.
		/// </summary>
		public virtual bool IsEmpty
		{
			get
			{
				foreach (IMember layout in this)
				{
					if (layout != null && layout is CLLayoutBase && !(layout as CLLayoutBase).IsEmpty)
						return false;
				}
				return true;
			}
		}
	}
}
