/*
 * Hosts an editor window with a tab strip over a list of content pages. The list is built once per
 * domain load: two fixed pages, then anything in ContentInjection. Menu items open the window on a
 * tab index. SetActualTab only records the index and sets a flag, and the next OnGUI calls Open on
 * that page before drawing it. Leaving a tab or destroying the window calls Reset. Update repaints
 * on every call while the mouse is inside the window, and otherwise on every 31st call. A small
 * settings object is read lazily from a JSON file under Application.dataPath and written back by
 * SaveConf.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEditor;

namespace EVLETEC.Wonderland
{
	public class NetWindow : EditorWindow
	{
		static GUIStyle DisabledProTab, EnabledProTab;
		
		public static GUIStyle Link;
		public static GUIStyle LinkFocus;
		public static GUIStyle LinkBold;
		public static GUIStyle LinkFocusBold;
		
		public static GUIStyle GreyLabel;
		public static GUIStyle GreyLink;

		/// <summary>
		/// Set by SetActualTab and consumed by the next OnGUI, which calls Open on the selected
		/// content exactly once.
		/// </summary>
		private Boolean _deleyedOpen = false;
		private Vector2 _scrollPosition = Vector2.zero;
		private int _actualTab = 0;
		private float _frameCount = 0f; // to limit repaint

		/// <summary>
		/// Static, so it is shared by every NetWindow and outlives a single window; it stays null
		/// until the first OnGUI.
		/// </summary>
		private static List<INetWindowContent> _contents;

		/// <summary>
		/// True between MouseEnterWindow and MouseLeaveWindow events; while set, Update repaints on
		/// every call.
		/// </summary>
		private Boolean _forceUpdate = false;

		[Serializable]
		private class Conf
        {
			public float SessionTimeout = 20f;
		}

		private static Conf __conf = null;
		private static string _filePath { get { return Path.Combine(Application.dataPath,"WonderlandNet.conf"); } }
		private static Conf _conf
        {
			get
            {
				// Loaded on first access only: a missing file or a null parse result gives a fresh
				// Conf with the defaults, e.g. SessionTimeout 20.
				if (__conf == null)
				{
					if (File.Exists(_filePath))
					{
						string s = File.ReadAllText(_filePath);
						Conf c = JsonUtility.FromJson<Conf>(s);
						if (c != null) __conf = c;
						else __conf = new Conf();
					}
					else
						__conf = new Conf();
				}
				return __conf;
			}
			set
			{
				__conf = value;
			}
		}

		public static void SaveConf()
		{
			// Reading _conf loads the file first if nothing is in memory yet, so a first call with
			// no file writes the defaults.
			string s = JsonUtility.ToJson(_conf);
			File.WriteAllText(_filePath, s);
		}

		/// <summary>
		/// Static, so styles and contents are built once per domain load by whichever NetWindow
		/// draws first.
		/// </summary>
		private static bool StaticInitialized = false;

		/// <summary>
		/// Copied into the content list only during the one-time static init, so entries must be
		/// added before the first OnGUI; later additions are not shown.
		/// </summary>
		public static List<INetWindowContent> ContentInjection = new List<INetWindowContent>();

		// style init
		private static void NetWindowStaticInit()
		{
			// tabs
			DisabledProTab = new GUIStyle("ButtonRight");
			EnabledProTab = new GUIStyle("ButtonRight");
			DisabledProTab.normal.textColor = new Color(0.5f, 0.05f, 0.05f);
			DisabledProTab.hover.textColor = new Color(0.7f, 0.05f, 0.05f);
			DisabledProTab.active.textColor = new Color(0.5f, 0.05f, 0.05f);
			// label link
			Link = new GUIStyle(EditorStyles.label);
			Link.hover.textColor = new Color(0.1f, 0.1f, 0.9f);
			Link.hover.background = Texture2D.whiteTexture;
			LinkFocus = new GUIStyle("LODSliderRangeSelected");
			LinkFocus.active.textColor = Link.normal.textColor;
			Link.active.textColor = LinkFocus.normal.textColor;
			LinkBold = new GUIStyle(Link);
			LinkBold.font = EditorStyles.boldFont;
			LinkFocusBold = new GUIStyle(LinkFocus);
			LinkFocusBold.font = EditorStyles.boldFont;
			GreyLink = new GUIStyle(Link);
			GreyLink.normal.textColor = Color.grey;
			GreyLabel = new GUIStyle(EditorStyles.label);
			GreyLabel.normal.textColor = Color.grey;
			// contents init
			_contents = new List<INetWindowContent>();
			// This order makes Dashboard index 0 and Clouds index 1; injected pages follow from
			// index 2.
			_contents.Add(new NetWindowDashboard());
			_contents.Add(new NetWindowClouds());
			foreach(INetWindowContent c in ContentInjection) _contents.Add(c);
		}

		// window init
		[MenuItem("Wonderland/Net/Dashboard", false, 2)]
		public static NetWindow ShowWindow()
		{
			// GetWindow returns the open instance if there is one. The tab 0 set here is
			// overridden by the callers below, and only the last index set before the next OnGUI
			// gets opened.
			NetWindow window = (NetWindow)GetWindow(typeof(NetWindow));
			window.minSize = new Vector2(800, 450);
			window.SetActualTab(0);
			return window;
		}

		[MenuItem("Wonderland/Net/Clouds", false, 3)]
		public static void ShowWindowClouds()
		{
			NetWindow w = ShowWindow();
			w.SetActualTab(1);
		}

		[MenuItem("Wonderland/Net/Scenes", false, 4)]
		public static void ShowWindowScenes()
		{
			// Index 2 is the first injected page, because the static init adds only Dashboard and
			// Clouds before it.
			NetWindow w = ShowWindow();
			w.SetActualTab(2);
		}
		
		public void Awake()
		{
			titleContent = new GUIContent("Net - Wonderland");
		}

		void OnDestroy()
		{
			// Pages live in the static list, so they keep their state between windows unless they
			// are reset here.
			foreach(INetWindowContent cont in _contents) cont.Reset();
		}

		void SetActualTab(int n)
		{
			_actualTab = n;
			// A newly selected tab starts scrolled to the top.
			_scrollPosition = Vector2.zero;
			_deleyedOpen = true;
		}

		// OnGUI
		public void OnGUI()
		{
			wantsMouseEnterLeaveWindow = true;	// enable mouse enter and mouse move events
			if(!StaticInitialized)
			{
				StaticInitialized = true;
				NetWindowStaticInit();
			}
			using (new WonderlandBodyScope("Wonderland_bgfull", false, default(Vector2))) // header
			{
				using (new EditorGUILayout.HorizontalScope())
				{
					// tab choice
					int chooseTab = -1;
					int tab = 0;
					foreach(INetWindowContent cont in _contents)
					{
						// The first tab gets the left cap style and the last tab the right cap; a
						// single tab takes the left style, because index 0 is checked first.
						string style = "ButtonMid";
						if(tab == 0) style = "ButtonLeft";
						else if(tab == _contents.Count-1) style = "ButtonRight";
						Color oldColor = GUI.color;
						if(!cont.IsActive)
						{
							// Inactive pages are tinted, and the previous color is restored after
							// the toggle so the other tabs keep the normal color.
							GUI.color = new Color(1f,0.9f,0.9f);
						}
						// The toggle reports true on every pass for the current tab, so only a
						// click on a different tab sets chooseTab.
						if(GUILayout.Toggle(_actualTab==tab, new GUIContent(" "+cont.Title,cont.MinIcon), new GUIStyle(style)))
						{
							if(_actualTab != tab)
							{
								chooseTab = tab;
							}
						}
						GUI.color = oldColor;
						tab++;
					}
					// change tab
					if(chooseTab >= 0)
					{
						// The page being left is reset before the switch; the new page's Open runs
						// later, through the delayed flag.
						if( _actualTab >= 0 )
                        {
							// reset last cont
							_contents[_actualTab].Reset();
						}
						SetActualTab(chooseTab);
					}
				}
			}
			using (new WonderlandSecondaryBodyScope()) // body scrolled
			{
				using (EditorGUILayout.ScrollViewScope scrollScope = new EditorGUILayout.ScrollViewScope(_scrollPosition))
				{

					if (_deleyedOpen)
					{
						// The flag is cleared before Open so the call happens once, and Repaint
						// requests another pass right after opening.
						_deleyedOpen = false;
						// open cont
						_contents[_actualTab].Open();
						Repaint();
					}

					// display actual part
					_contents[_actualTab].Draw();
					
					_scrollPosition = scrollScope.scrollPosition;
				}
			}
			
			// force update
			if( Event.current.type == EventType.MouseEnterWindow ) { _forceUpdate = true; }
			else if( Event.current.type == EventType.MouseLeaveWindow ) { _forceUpdate = false; }
			else if( Event.current.type == EventType.MouseDown ) { EditorGUI.FocusTextInControl(null); }
		}

		void Update ()
		{
			// While forced, || short-circuits, so the counter is not advanced and a repaint
			// happens even during a build. Otherwise calls 1 to 30 pass, the 31st repaints unless
			// a player build is running, and the counter returns to 0.
			if (_forceUpdate || ++_frameCount > 30 && !BuildPipeline.isBuildingPlayer)
			{
				_frameCount = 0;
				Repaint();
			}
		}
	}
}
