/*
 * Holds an element's layout: caption text, colours and alignment, grid position and size, and
 * whether the value is enabled. Each persisted setter acts only on a real change, sets the
 * layout-modified flag and calls OnLayoutChanged. That forwards to the base change notification
 * only while no BeginUpdate is pending. Offset, CTHeight and CTLocation are runtime adjustments
 * that change the reported position and size; they do not set the modified flag, and they are
 * neither copied nor saved. Layouts load from and save to XML.
 */
using System;
using System.Windows.Forms;

namespace NorsaVex.Compass.Setup.DataModel
{
	public class CLLayoutBase : CLMemberBase, ILayout
	{
		protected string _Caption;
		protected System.Drawing.Point _GridLocation;
		protected System.Drawing.Size _GridSize;
		/// <summary>
		/// Runtime adjustments; Clear, CopyFrom and SaveToXml leave them out.
		/// </summary>
		private int offset = 0;
		private int ctHeight = 0;
		protected bool _ValueEnabled = true;
		private System.Drawing.Point ctLocation = System.Drawing.Point.Empty;
		protected System.Drawing.Color _CaptionForeColor;
		protected System.Drawing.Color _CaptionBackColor;
		protected ECaptionAlignment _CaptionVisible;
		/// <summary>
		/// Count of unmatched BeginUpdate calls; change notification is suppressed while it is
		/// above zero.
		/// </summary>
		protected int _Updatecounter;

		public CLLayoutBase()
		{
			Initialize();
		}

		public CLLayoutBase(CLLayoutBase source)
		{
			Initialize();
			if (source != null)
				CopyFrom(source);
		}

		/// <summary>
		/// Resets the persisted fields to their defaults but keeps the runtime adjustments.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			_Caption = null;
			_CaptionBackColor = System.Drawing.Color.Empty;
			_CaptionForeColor = System.Drawing.Color.Empty;
			_CaptionVisible = ECaptionAlignment.Top;
			_GridLocation = new System.Drawing.Point(0, 0);
			_GridSize = new System.Drawing.Size(0, 0);
			_ValueEnabled = true;
			_LayoutModifiedFlag = false;
			OnLayoutChanged();
		}

		/// <summary>
		/// Uses the adjusted size, so a stored size of (0,0) with CTHeight 3 reports (0,3) and is
		/// not empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				if (GridSize.IsEmpty)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Copies only persisted fields and marks the layout as modified.
		/// </summary>
		public virtual void CopyFrom(CLLayoutBase source)
		{
			if (source == null)
				return;
			_Caption = source.Caption;
			_GridLocation = source._GridLocation;
			_GridSize = source._GridSize;
			_CaptionForeColor = source.CaptionForeColor;
			_CaptionBackColor = source.CaptionBackColor;
			_CaptionVisible = source.CaptionVisible;
			_ValueEnabled = source.ValueEnabled;
			_LayoutModifiedFlag = true;
			OnLayoutChanged();
		}

		public CLLayoutBase(IOwner owner)
		{
			Initialize();
			Owner = owner;
		}

		private void Initialize()
		{
		}

		#region ILayout Members

		public string Caption
		{
			get { return _Caption; }
			set
			{
				if (_Caption != value)
				{
					_Caption = value;
					_LayoutModifiedFlag = true;
					OnLayoutChanged();
				}
			}
		}

		/// <summary>
		/// A non-empty CTLocation overrides everything; otherwise the stored location is shifted
		/// down by Offset, e.g. (4,2) with Offset 3 reads as (4,5). The setter stores the unshifted
		/// value.
		/// </summary>
		public System.Drawing.Point GridLocation
		{
			get
			{
				if (CTLocation != System.Drawing.Point.Empty)
					return CTLocation;
				return new System.Drawing.Point(_GridLocation.X, _GridLocation.Y + this.Offset);
			}
			set
			{
				if (_GridLocation != value)
				{
					_GridLocation = value;
					_LayoutModifiedFlag = true;
					OnLayoutChanged();
				}
			}
		}

		/// <summary>
		/// Reported height includes CTHeight, e.g. (5,2) with CTHeight 1 reads as (5,3). Empty
		/// sizes are ignored by the setter.
		/// </summary>
		public System.Drawing.Size GridSize
		{
			get
			{
				return new System.Drawing.Size(_GridSize.Width, _GridSize.Height + this.CTHeight);
			}
			set
			{
				if (_GridSize != value && !value.IsEmpty)
				{
					_GridSize = value;
					_LayoutModifiedFlag = true;
					OnLayoutChanged();
				}
			}
		}

		public int Offset
		{
			get { return offset; }
			set
			{
				if (offset != value)
				{
					offset = value;
					OnLayoutChanged();
				}
			}
		}

		public int CTHeight
		{
			get { return ctHeight; }
			set
			{
				if (ctHeight != value)
				{
					ctHeight = value;
					OnLayoutChanged();
				}
			}
		}

		/// <summary>
		/// Stored height without the CTHeight addition.
		/// </summary>
		public int OrgHeight
		{
			get { return _GridSize.Height; }
		}

		public System.Drawing.Point CTLocation
		{
			get { return ctLocation; }
			set
			{
				if (ctLocation != value)
				{
					ctLocation = value;
					OnLayoutChanged();
				}
			}
		}

		public System.Drawing.Color CaptionForeColor
		{
			get { return _CaptionForeColor; }
			set
			{
				if (_CaptionForeColor != value)
				{
					_CaptionForeColor = value;
					_LayoutModifiedFlag = true;
					OnLayoutChanged();
				}
			}
		}

		public System.Drawing.Color CaptionBackColor
		{
			get { return _CaptionBackColor; }
			set
			{
				if (_CaptionBackColor != value)
				{
					_CaptionBackColor = value;
					_LayoutModifiedFlag = true;
					OnLayoutChanged();
				}
			}
		}

		public ECaptionAlignment CaptionVisible
		{
			get { return _CaptionVisible; }
			set
			{
				if (_CaptionVisible != value)
				{
					_CaptionVisible = value;
					_LayoutModifiedFlag = true;
					OnLayoutChanged();
				}
			}
		}

		public bool ValueEnabled
		{
			get { return _ValueEnabled; }
			set
			{
				if (ValueEnabled != value)
				{
					_ValueEnabled = value;
					_LayoutModifiedFlag = true;
					OnLayoutChanged();
				}
			}
		}

		#endregion

		#region IMember Members

		/// <summary>
		/// Members of any other type are ignored. A missing caption keeps the current one, and a
		/// zero width or height is replaced by 2.
		/// </summary>
		public override void ReadFromXmlClass(XLSetupBase member)
		{
			if (!(member is XLLayoutBase))
				return;
			XLLayoutBase layout = member as XLLayoutBase;
			if (layout.Caption != null && layout.Caption.Value != null)
				_Caption = layout.Caption.Value;
			_GridLocation = new System.Drawing.Point(layout.GridLocation.X, layout.GridLocation.Y);

			_GridSize = new System.Drawing.Size(layout.GridSize.W != 0 ? layout.GridSize.W : 2, layout.GridSize.H != 0 ? layout.GridSize.H : 2);
			// Named colours load by name and all others from R, G and B; alpha is always full. A
			// colour with neither is empty. This mirrors SaveToXml.
			if (layout.CaptionForeColor.Value != null)
				_CaptionForeColor = System.Drawing.Color.FromName(layout.CaptionForeColor.Value);
			else if (layout.CaptionForeColor.R != null)
				_CaptionForeColor = System.Drawing.Color.FromArgb(Convert.ToInt32(layout.CaptionForeColor.R), Convert.ToInt32(layout.CaptionForeColor.G), Convert.ToInt32(layout.CaptionForeColor.B));
			else
				_CaptionForeColor = System.Drawing.Color.Empty;
			if (layout.CaptionBackColor.Value != null)
				_CaptionBackColor = System.Drawing.Color.FromName(layout.CaptionBackColor.Value);
			else if (layout.CaptionBackColor.R != null)
				_CaptionBackColor = System.Drawing.Color.FromArgb(Convert.ToInt32(layout.CaptionBackColor.R), Convert.ToInt32(layout.CaptionBackColor.G), Convert.ToInt32(layout.CaptionBackColor.B));
			else
				_CaptionBackColor = System.Drawing.Color.Empty;
			// Enum.Parse throws if the stored name is not an ECaptionAlignment member.
			_CaptionVisible = (ECaptionAlignment)Enum.Parse(typeof(ECaptionAlignment), layout.CaptionVisible.Value.ToString());
			if (layout.ValueEnabled != null)
			{
				_ValueEnabled = Convert.ToBoolean(layout.ValueEnabled.Value.ToString());
			}

			// Base data is read after the layout fields.
			base.ReadFromXmlClass(member);
		}

		/// <summary>
		/// Writes every child element, even when a value is empty. Empty colours become an element
		/// with no attributes, which ReadFromXmlClass reads back as empty.
		/// </summary>
		public override void SaveToXml(XmlTransmitter.CLXmlElement topelement)
		{
			XmlTransmitter.CLXmlElement el;
			el = topelement.AppendChild("Caption");
			el.AppendAttribute("Value", _Caption);
			el = topelement.AppendChild("GridLocation");
			el.AppendAttribute("X", _GridLocation.X.ToString());
			el.AppendAttribute("Y", _GridLocation.Y.ToString());
			el = topelement.AppendChild("GridSize");
			el.AppendAttribute("W", _GridSize.Width.ToString());
			el.AppendAttribute("H", _GridSize.Height.ToString());
			el = topelement.AppendChild("CaptionForeColor");
			if (_CaptionForeColor.IsKnownColor)
			{
				el.AppendAttribute("Value", _CaptionForeColor.ToKnownColor().ToString());
			}
			else if (!_CaptionForeColor.IsEmpty)
			{
				el.AppendAttribute("R", _CaptionForeColor.R.ToString());
				el.AppendAttribute("G", _CaptionForeColor.G.ToString());
				el.AppendAttribute("B", _CaptionForeColor.B.ToString());
			}
			el = topelement.AppendChild("CaptionBackColor");
			if (_CaptionBackColor.IsKnownColor)
			{
				el.AppendAttribute("Value", _CaptionBackColor.ToKnownColor().ToString());
			}
			else if (!_CaptionBackColor.IsEmpty)
			{
				el.AppendAttribute("R", _CaptionBackColor.R.ToString());
				el.AppendAttribute("G", _CaptionBackColor.G.ToString());
				el.AppendAttribute("B", _CaptionBackColor.B.ToString());
			}
			el = topelement.AppendChild("CaptionVisible");
			el.AppendAttribute("Value", _CaptionVisible.ToString());
			el = topelement.AppendChild("ValueEnabled");
			el.AppendAttribute("Value", _ValueEnabled.ToString());
		}

		#endregion

		protected virtual void OnLayoutChanged()
		{
			if (_Updatecounter == 0)
				base.OnChanged();
		}

		public virtual void BeginUpdate()
		{
			_Updatecounter++;
		}

		/// <summary>
		/// The counter never drops below zero. Reaching zero does not raise a change by itself, so
		/// edits made inside the update block are reported only when a later change occurs.
		/// </summary>
		public virtual void EndUpdate()
		{
			if (_Updatecounter > 0)
				_Updatecounter--;
		}
	}
}
