using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EVLETEC.Wonderland
{
	/// <summary>
	/// Vertical list of items (each pushed after being drawn) that can be reordered by dragging their handle
	/// </summary>
	public class ReorderableRectsScope : GUI.Scope
	{
		public enum EStyle { Default, Drag, Thin }

		class DragState
		{
			public Rect Rect;
			public int From;
		}

		/// <summary>
		/// Static so the drag survives between GUI events. It is shared by every scope, and
		/// CloseScope only acts while the stored rect still sits at the stored index.
		/// </summary>
		static DragState _drag = null;

		public Action<int, int> OnDrop = null;
		public Action OnDragBegin = null;
		public Action OnDragEnd = null;

		Color _color;
		EStyle _style;
		List<Rect> _rects = new List<Rect>();

		public ReorderableRectsScope(Color color, EStyle style = EStyle.Default)
		{
			_color = color;
			_style = style;
			GUILayout.BeginVertical();
		}

		/// <summary>
		/// Registers the last drawn layout rect as the next item, with its drag handle
		/// </summary>
		public void PushItem()
		{
			Rect r = GUILayoutUtility.GetLastRect();
			_rects.Add(r);
			if (_style == EStyle.Default) return;

			// Thin: a 5px strip inside the right edge. Drag: a 5x15 box 2px outside the right
			// edge, centred vertically.
			Rect handle = _style == EStyle.Thin ? new Rect(r.xMax - 5f, r.y, 5f, r.height) : new Rect(r.xMax + 2f, r.y + (r.height - 15f) / 2f, 5f, 15f);
			GUI.Box(handle, GUIContent.none, Style.UDarrows);

			Event e = Event.current;
			if (e.type == EventType.MouseDown && e.button == 0 && handle.Contains(e.mousePosition))
			{
				_drag = new DragState { Rect = r, From = _rects.Count - 1 };
				if (OnDragBegin != null) OnDragBegin();
				e.Use();
			}
		}

		protected override void CloseScope()
		{
			GUILayout.EndVertical();
			if (_drag == null || _drag.From >= _rects.Count || _rects[_drag.From] != _drag.Rect) return;

			Event e = Event.current;
			// Target is the last item whose top is at or above the mouse. Tops 0, 20, 40 with
			// mouse y 25 give index 1.
			int to = Mathf.Clamp(_rects.Count(r => r.y <= e.mousePosition.y) - 1, 0, _rects.Count - 1);
			if (e.type == EventType.Repaint)
			{
				Rect r = _rects[to];
				GUI.color = _color;
				// The line goes below the target when moving down and above it otherwise, matching
				// where ReorderList puts the item.
				GUI.DrawTexture(new Rect(r.x, to > _drag.From ? r.yMax : r.y - 2f, r.width, 2f), Texture2D.whiteTexture);
				GUI.color = Color.white;
			}
			else if (e.type == EventType.MouseDrag)
			{
				e.Use();
			}
			else if (e.type == EventType.MouseUp)
			{
				int from = _drag.From;
				_drag = null;
				if (OnDrop != null) OnDrop(from, to);
				if (OnDragEnd != null) OnDragEnd();
				e.Use();
			}
		}

		/// <summary>
		/// Moves the element at from to the index to
		/// </summary>
		public static List<T> ReorderList<T>(List<T> list, int from, int to)
		{
			// Remove, then insert at the new index. Moving from 0 to 2 in [A,B,C] gives [B,C,A].
			T item = list[from];
			list.RemoveAt(from);
			list.Insert(to, item);
			return list;
		}
	}
}
