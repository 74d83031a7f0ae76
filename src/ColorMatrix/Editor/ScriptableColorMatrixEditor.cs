/*
 * Draws a Unity inspector for ScriptableColorMatrix assets that edits hue, saturation, lightness,
 * a color range, ratio, inversion, channel swap and a list of weighted custom matrices, and
 * previews the result through a shader material. Each single-target pass pushes the target's
 * generated matrix into the preview material, draws controls that write straight into Target.Data,
 * and then compares the asset against a clone taken before drawing to decide whether to mark it
 * dirty and raise the global refresh flag. With several targets selected it shows a read-only
 * summary for each asset, plus a nested editor on a scratch instance whose hue, saturation and
 * lightness are set onto, or added to, every selected asset. Range settings pack two slider bounds
 * into the single float Range.w, which DrawRange encodes and GetRatioColorRange decodes.
 */
namespace EVLETEC.Wonderland {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using UnityEditor;
	using UnityEngine;

	[CanEditMultipleObjects]
	[CustomEditor(typeof(ScriptableColorMatrix))]
	public class ScriptableColorMatrixEditor : Editor {
		#region Attributes and Properties
		/// <summary>
		/// Starts as an empty delegate so Invoke can be called without a null check; it is raised
		/// after a detected change in single editing and once per target on a bulk Apply.
		/// </summary>
		public event Action OnValueUpdate = () => { };
		/// <summary>
		/// When true, a change detected in OnSingleInspectorGUI still dirties the asset and raises
		/// OnValueUpdate but does not set ColorMatrix.InEditorRefreshGlobalCM.
		/// </summary>
		public bool IsLocalEdit = false;

		private ScriptableColorMatrix Target { get { return target as ScriptableColorMatrix; } }
		/// <summary>
		/// Builds a new list on every access, so callers that loop over it should read it once.
		/// </summary>
		private List<ScriptableColorMatrix> Targets { get { return targets.Select(t => t as ScriptableColorMatrix).ToList(); } }

		public Material PreviewMaterial { get { return _cmPreviewMaterial; } }

		/// <summary>
		/// Editor time in seconds of the last change detected in OnSingleInspectorGUI; bulk Apply
		/// does not update it.
		/// </summary>
		public double LastUpdateTime { get; protected set; }


		/// <summary>
		/// 0 means Set mode and 1 means Add mode for bulk operations; it is passed to each new
		/// ObjUpdated and switched by the Set/Add toggles.
		/// </summary>
		private int						_bulkUpdateType = 0;
		/// <summary>
		/// Scratch asset edited by the nested bulk editor; it is never saved, and its values are
		/// only read when Apply is pressed.
		/// </summary>
		private ScriptableColorMatrix	_bulkUpdateObject = null;
		private Editor					_bulkEditor = null;

		private Texture2D				_topBasePreviewTexture = null;
		private Texture2D				_topPreviewTexture = null;
		private Texture2D				_previewTexture = null;

		private FadeGroupContainer	_fgcAdvanced;
		private FadeGroupContainer	_fgcCustoms;
		private FadeGroupContainer	_fgcRanges;
		private FadeGroupContainer	_fgcResult;

		protected Material			_cmPreviewMaterial;
		private ObjUpdated			_objUpdated;

		/// <summary>
		/// Toggled by the eye button next to the range gradient and sent to the preview shader as
		/// _DebugCM.
		/// </summary>
		private bool						_debugRange = false;
		/// <summary>
		/// Lazily filled by InitMatricesList with the name and value of each public static Mat4x4
		/// field of CustomColorMatrix, and then reused for the life of this editor instance.
		/// </summary>
		private Dictionary<string, Mat4x4>	_customMatrices = null;
		#endregion

		#region Methods in Editor
		public void UpdatePreviewMaterial() {
			// Regenerates the matrix from the current target data and uploads it, so the material
			// returned by PreviewMaterial matches the asset.
			this.ApplyColorMatrix(Target.GenMatrix());
		}

		[UnityEditor.InitializeOnLoadMethod]
		static void Init() {
			GizmosUtility.SetIcon<ScriptableColorMatrix>("ColorMatrix_icon_file");
		}

		private void OnEnable() {
			// Each editor instance owns its own material, so previews in different inspectors do
			// not share matrix uniforms.
			this._cmPreviewMaterial = new Material(Shader.Find("ColorMatrix/Sprites/Default"));
			// Keying each fade group on the target's hash code, or -1 when there is no target,
			// keeps the open or closed state separate for each asset.
			this._fgcAdvanced = new FadeGroupContainer(this, "Advanced", target != null ? target.GetHashCode() : -1);
			this._fgcCustoms = new FadeGroupContainer(this, "Custom matrices", target != null ? target.GetHashCode() : -1);
			this._fgcRanges = new FadeGroupContainer(this, "Range", target != null ? target.GetHashCode() : -1);
			this._fgcResult = new FadeGroupContainer(this, "Output", target != null ? target.GetHashCode() : -1);

			// A zero Range means no range filter is stored, so the Range group keeps the state it
			// already has.
			if (Target != null && Target.Data != null && Target.Data.Range != Vector4.zero) {
				// even if the container is shut, only on init we open it to show the result in editor
				this._fgcRanges.Opened = !(Target.Data.Range.w == 0f);
			}
		}

		private const int _largeScreenWidth = 350;
		public override void OnInspectorGUI() {
			if (ColorMatrix.InEditorRefreshGlobalCM) {
				// That case occures only when a single Editor is drawn
				ColorMatrix.InEditorRefreshGlobalCM = false;
			}

			// A single target gets the full editor, and any larger selection gets the summary and
			// bulk view.
			if (targets.Length == 1) {
				this.OnSingleInspectorGUI();
			} else {
				this.OnMultipleInspectorGUI();
			}
		}

		public void OnSingleInspectorGUI(bool basic = false) {
			// New or reset assets can have null Data, and every drawer below dereferences
			// Target.Data, so it is created before anything else reads it.
			if (Target.Data == null) {
				Target.Data = new ScriptableColorMatrix.ColorMatrixData();
			}
			
			// Detect whether changes were made or not
			ScriptableColorMatrix oldValue = Target.Clone();

			// The material is updated before drawing, so the preview shows the values from before
			// this pass's edits; an edit shows up in the preview on the next repaint.
			ApplyColorMatrix(Target.GenMatrix());

			// Recording before any control writes to Target.Data lets the field writes below be
			// undone as a single step.
			Undo.RecordObject(target, "ColorMatrix Changed");
			EditorGUI.BeginChangeCheck();
			
			// Above 350 pixels the preview sits to the right of the sliders; at 350 or less it is
			// stacked above them.
			bool largeDrawer = Screen.width > _largeScreenWidth;
			if (!largeDrawer) {
				this.DrawTopPreview(64f);
				GUILayout.Space(14f);
			}

			using (new GUILayout.HorizontalScope()) {
				this.DrawMainSection(basic);

				if (largeDrawer) {
					GUILayout.Space(7f);
					GUILayout.FlexibleSpace();
					// Between 351 and 485 pixels wide, the preview column is capped at half the
					// window so it cannot crowd out the sliders.
					using (var _ = Screen.width < 486f ? new GUILayout.VerticalScope(GUILayout.MaxWidth(Screen.width / 2f)) : new GUILayout.VerticalScope()) {
						this.DrawTopPreview(64f);
						this.DrawPreviewSection();
					}
				}
			}

			// The result of EndChangeCheck is discarded; change detection relies on the Equals
			// comparison with the clone below, which also catches writes that bypass GUI change
			// tracking, such as the range reset in DrawRange.
			EditorGUI.EndChangeCheck();

			// Only a real value difference dirties the asset and records LastUpdateTime, so plain
			// repaints do not mark the asset as modified.
			if (!Target.Equals(oldValue)) {
				OnValueUpdate.Invoke();
				EditorUtility.SetDirty(target);
				LastUpdateTime = EditorApplication.timeSinceStartup;

				if (!IsLocalEdit) {
					ColorMatrix.InEditorRefreshGlobalCM = true;
				}
			}
		}

		public void OnMultipleInspectorGUI() {
			// Read once into a local so the list is not rebuilt per use; the loop variable below
			// hides the inherited target field.
			List<ScriptableColorMatrix> targets = Targets;

			bool shortLabels = Screen.width < _largeScreenWidth;
			foreach (ScriptableColorMatrix target in targets) {
				using (new SimpleScope()) {
					using (new GUILayout.HorizontalScope()) {
						using (new GUILayout.VerticalScope(GUILayout.Width(64f))) {
							// The one preview material is reloaded with each asset's matrix just
							// before that asset's square preview is drawn.
							this.ApplyColorMatrix(target.GenMatrix());
							GUILayout.Space(8f);
							this.DrawSquareTopPreview(64f);
						}
						using (new GUILayout.VerticalScope()) {
							EditorGUILayout.LabelField(target.name, EditorStyles.boldLabel);
							using (new GUILayout.HorizontalScope(GUILayout.Width(Screen.width - 64f))) {
								float halfWindowWidth = Screen.width / 2f - 64f;
								if (target.Data == null) {
									target.Data = new ScriptableColorMatrix.ColorMatrixData();
								}

								using (new GUILayout.VerticalScope(GUILayout.Width(halfWindowWidth))) {

									// While a bulk change is pending for hue, the label shows in
									// red the value the target would have after Apply rather than
									// its current value.
									if (_objUpdated != null && _objUpdated.Valid && _objUpdated.Hue) {
										GUI.color = Color.red;
										EditorGUILayout.LabelField(
											(shortLabels ? "Hue " : "Hue            ") + _objUpdated.GetHue(target.Data.HueRotation) + "°",
											EditorStyles.whiteLabel, GUILayout.Width(halfWindowWidth));
										GUI.color = Color.white;
									} else {
										EditorGUILayout.LabelField((shortLabels ? "Hue " : "Hue            ") + target.Data.HueRotation + "°",
											GUILayout.Width(halfWindowWidth));
									}

									if (_objUpdated != null && _objUpdated.Valid && _objUpdated.Sat) {

										GUI.color = Color.red;
										// In Add mode the shown value is the target's saturation
										// plus the bulk offset, for example 0.8 plus (1.3 - 1)
										// gives 1.1.
										EditorGUILayout.LabelField((shortLabels ? "Sat  " : "Saturation  ") + _objUpdated.GetSat(target.Data.Saturation),
											EditorStyles.whiteLabel, GUILayout.Width(halfWindowWidth));
										GUI.color = Color.white;
									} else {
										EditorGUILayout.LabelField((shortLabels ? "Sat  " : "Saturation  ") + target.Data.Saturation.ToString(),
											GUILayout.Width(halfWindowWidth));
									}

									if (_objUpdated != null && _objUpdated.Valid && _objUpdated.Ltn) {
										GUI.color = Color.red;
										EditorGUILayout.LabelField((shortLabels ? "Lgt " : "Lightness    ") + _objUpdated.GetLtn(target.Data.Lightness),
											EditorStyles.whiteLabel, GUILayout.Width(halfWindowWidth));
										GUI.color = Color.white;
									} else {
										EditorGUILayout.LabelField((shortLabels ? "Lgt  " : "Lightness    ") + target.Data.Lightness.ToString(),
											GUILayout.Width(halfWindowWidth));
									}
								}

								using (new GUILayout.VerticalScope(GUILayout.Width(halfWindowWidth))) {
									// Builds text such as "50% BGR" from SwapRatio 0.5 and Swap
									// {2,1,0}, using the first letter of each enum name; when Swap
									// does not have three entries it appends "RGB" with no space.
									string swapRGB = Mathf.RoundToInt(target.Data.SwapRatio * 100f) + "%" +
											(target.Data.Swap.Length == 3 ? 
											" " + ((ESwapColorPopup)target.Data.Swap[0]).ToString().Substring(0, 1) +
												  ((ESwapColorPopup)target.Data.Swap[1]).ToString().Substring(0, 1) +
												  ((ESwapColorPopup)target.Data.Swap[2]).ToString().Substring(0, 1) : "RGB" );

									EditorGUILayout.LabelField((shortLabels ? "Rat  " : "Ratio         ") + target.Data.Ratio.ToString());
									EditorGUILayout.LabelField((shortLabels ? "Inv  " : "Inversion  ") + (target.Data.Inversion ? "Yes" : "No"));
									EditorGUILayout.LabelField((shortLabels ? "Swp " : "Swap        ") + swapRGB);
								}
							}

							// A w of zero means no range filter, so the disabled color field
							// appears only for assets that use a range.
							if (target.Data.Range.w != 0) {
								GUI.enabled = false;
								EditorGUILayout.ColorField(
									"Range",
									new Color(target.Data.Range.x, target.Data.Range.y, target.Data.Range.z),
									GUILayout.MaxWidth(Screen.width - 78f)
								);
								GUI.enabled = true;
							}

							// The name lookup below needs the reflection cache, which may not have
							// been filled in this view yet.
							InitMatricesList();

							List<string> matricesList = new List<string>();
							// Each stored sub-matrix is named by searching the cache for an equal
							// matrix value; the first match wins, and a matrix with no matching
							// field is listed as "Unknown matrix".
							for (int j = 0; j < target.Data.Matrices.Count; j++) {
								string matrixName = "Unknown matrix";
								foreach (KeyValuePair<string, Mat4x4> entry in _customMatrices) {
									if (entry.Value.Equals(target.Data.Matrices[j].Key)) {
										matrixName = entry.Key;
										break;
									}
								}
								matricesList.Add(matrixName);
							}
							if (matricesList.Count > 0) {
								EditorGUILayout.LabelField("+ " + matricesList.Aggregate((a, b) => a + ", " + b));
							}
						}
					}
				}
				GUILayout.Space(2f);
			}

			GUILayout.Space(12f);
			// Recreates the scratch asset and its tracker when either is missing or the tracker's
			// object or data no longer exists, keeping the current Set or Add mode.
			if (_bulkUpdateObject == null || _objUpdated == null || !_objUpdated.Valid) {
				// initializing bulk update instruction
				_bulkUpdateObject = (ScriptableColorMatrix)ScriptableObject.CreateInstance(typeof(ScriptableColorMatrix));
				// local bulk updated object so that we track changes
				_objUpdated = new ObjUpdated(_bulkUpdateObject, _bulkUpdateType == 0);
			}

			EditorGUILayout.LabelField("Bulk Operation", EditorStyles.centeredGreyMiniLabel);
			// Reuses or replaces _bulkEditor with a nested editor of this same class bound to the
			// scratch asset; basic mode limits it to the three sliders.
			Editor.CreateCachedEditor(_bulkUpdateObject, typeof(ScriptableColorMatrixEditor), ref _bulkEditor);
			(_bulkEditor as ScriptableColorMatrixEditor).OnSingleInspectorGUI(basic: true);

			using (new EditorGUILayout.HorizontalScope()) {
				// The two toggles act as a radio pair; the one clicked updates both the stored
				// mode and the live tracker, so the red previews switch at once.
				if (GUILayout.Toggle(_bulkUpdateType == 0, "Set", "LargeButtonLeft")) {
					_bulkUpdateType = 0;
					_objUpdated.ModeSet = true;
				}
				if (GUILayout.Toggle(_bulkUpdateType == 1, "Add", "LargeButtonRight")) {
					_bulkUpdateType = 1;
					_objUpdated.ModeSet = false;
				}

				GUILayout.FlexibleSpace();
				// Replaces the scratch asset, which sets hue, saturation and lightness back to the
				// values of a fresh instance and clears the sticky flags.
				if (GUILayout.Button("Reset")) {
					_bulkUpdateObject = (ScriptableColorMatrix)ScriptableObject.CreateInstance(typeof(ScriptableColorMatrix));
					_objUpdated = new ObjUpdated(_bulkUpdateObject, _bulkUpdateType == 0);
				}
				if (GUILayout.Button("Apply")) {
					foreach (ScriptableColorMatrix target in targets) {
						// All three values go through the getters whatever the flags say, so in
						// Set mode each target takes the scratch asset's hue, saturation and
						// lightness, and in Add mode the neutral values 0, 1 and 0 leave targets
						// unchanged.
						target.Data.HueRotation = _objUpdated.GetHue(target.Data.HueRotation);
						target.Data.Saturation = _objUpdated.GetSat(target.Data.Saturation);
						target.Data.Lightness = _objUpdated.GetLtn(target.Data.Lightness);

						OnValueUpdate.Invoke();
						EditorUtility.SetDirty(target);
						ColorMatrix.InEditorRefreshGlobalCM = true;
					}
				}
			}
			// Grey summary of the pending bulk operation; each line appears only while its sticky
			// flag is set.
			if (_bulkUpdateObject.Data != null) {
				GUI.color = Color.gray;
				if (_objUpdated.Hue) {
					EditorGUILayout.LabelField("Hue", _bulkUpdateObject.Data.HueRotation + "°", EditorStyles.whiteLabel);
				}
				if (_objUpdated.Sat) {
					// In Add mode saturation is shown as an offset from the neutral 1, so 1.3 is
					// displayed as 0.3.
					EditorGUILayout.LabelField("Sat", _objUpdated.ModeSet ? _bulkUpdateObject.Data.Saturation.ToString() : (_bulkUpdateObject.Data.Saturation - 1f).ToString(), EditorStyles.whiteLabel);
				}
				if (_objUpdated.Ltn) {
					EditorGUILayout.LabelField("Ltn", _bulkUpdateObject.Data.Lightness.ToString(), EditorStyles.whiteLabel);
				}
				GUI.color = Color.white;
			}
		}

		/// <summary>
		/// Tracks which of hue, saturation and lightness the bulk scratch asset changes, and
		/// computes the value each target would receive in Set or Add mode.
		/// </summary>
		private class ObjUpdated {
			ScriptableColorMatrix	_obj;
			public bool ModeSet = true;
			bool					_hue = false;
			bool					_sat = false;
			bool					_ltn = false;

			public ObjUpdated(ScriptableColorMatrix obj, bool modeSet) {
				_obj = obj;
				ModeSet = modeSet;
			}

			/// <summary>
			/// Guards the getters below, which dereference _obj.Data without checking for null.
			/// </summary>
			public bool Valid { get { return _obj != null && _obj.Data != null; } }

			/// <summary>
			/// Set whenever hue differs from its neutral 0; in Set mode the flag then stays true
			/// even after hue goes back to 0, so an explicit 0 is still applied, while Add mode
			/// clears it because adding 0 changes nothing.
			/// </summary>
			public bool	Hue {
				get {
					if (_obj.Data.HueRotation != 0f)
						_hue = true;
					else
						if (!ModeSet)
							_hue = false;
					return _hue;
				}
			}

			public float GetHue(float val) {
				// Set mode replaces the value and Add mode offsets it, for example target 30 plus
				// bulk -45 gives -15 in Add mode and -45 in Set mode.
				return ModeSet ? _obj.Data.HueRotation : val + _obj.Data.HueRotation;
			}

			public bool	Sat {
				get {
					// Saturation is neutral at 1 rather than 0, so a change is detected against 1.
					if (_obj.Data.Saturation != 1f)
						_sat = true;
					else
						if (!ModeSet)
							_sat = false;
					return _sat;
				}
			}

			public float GetSat(float val) {
				// Add mode adds only the difference from the neutral 1, so a bulk value of 1
				// leaves each target as it is.
				return ModeSet ? _obj.Data.Saturation : val + (_obj.Data.Saturation - 1f);
			}

			public bool Ltn {
				get {
					// Lightness is neutral at 0, and the flag is sticky in the same way as hue.
					if (_obj.Data.Lightness != 0f)
						_ltn = true;
					else
						if (!ModeSet)
							_ltn = false;
					return _ltn;
				}
			}

			public float GetLtn(float val) {
				return ModeSet ? _obj.Data.Lightness : val + _obj.Data.Lightness;
			}
		}

		/// <summary>
		/// Lazily loads both embedded textures the first time the top preview is drawn.
		/// </summary>
		public void DrawTopPreview(float height = 64f) {
			if (_topPreviewTexture == null) {
				_topPreviewTexture = TextureUtility.GetEmbeddedIcon("ColorMatrix_sliderRanges");
				_topBasePreviewTexture = TextureUtility.GetEmbeddedIcon("ColorMatrix_topBasePreview");
			}

			// Compute layout height based on width restrictions
			Rect previewNormalRect = GUILayoutUtility.GetRect(
				100f,
				Mathf.Min(_topPreviewMaxWidth, Screen.width),
				6f, 6f);
			// A 6-pixel strip with the unmodified base texture sits above the material-filtered
			// strip, so the original and the adjusted colors can be compared.
			EditorGUI.DrawPreviewTexture(previewNormalRect, _topBasePreviewTexture);

			// Width is between 100 pixels and the smaller of 243 and the window width; the
			// filtered strip takes the remaining height - 6 pixels, for example 58 when height is
			// 64.
			Rect previewRect = GUILayoutUtility.GetRect(
				100f,
				Mathf.Min(_topPreviewMaxWidth, Screen.width),
				height - 6f, height - 6f);
			EditorGUI.DrawPreviewTexture(previewRect, _topPreviewTexture, _cmPreviewMaterial);
		}

		public void DrawSquareTopPreview(float height = 64f) {
			if (_topPreviewTexture == null) {
				_topPreviewTexture = TextureUtility.GetEmbeddedIcon("ColorMatrix_sliderRanges");
			}

			// Compute layout height based on width restrictions
			Rect previewRect = GUILayoutUtility.GetRect(height * 0.5f, height, height, height);
			EditorGUI.DrawPreviewTexture(previewRect, _topPreviewTexture, _cmPreviewMaterial);
		}

		private const float _topPreviewMaxWidth = 243f;
		private void DrawPreviewSection() {
			if (_previewTexture == null) {
				_previewTexture = TextureUtility.GetEmbeddedIcon("ColorMatrix_preview");
			}
			
			// Compute layout height based on width restrictions
			Rect previewRect = GUILayoutUtility.GetAspectRect(1f,
				GUILayout.MinWidth(100f),
				GUILayout.MaxWidth(Mathf.Min(_topPreviewMaxWidth, Screen.width)));
			EditorGUI.DrawPreviewTexture(previewRect, _previewTexture, _cmPreviewMaterial);
		}
		
		private void DrawRange() {
			// Range.w packs the gradient bounds: its integer part is the upper bound times 100,
			// and its fraction is the lower bound.
			using (var scope = new FadeGroupScope(_fgcRanges)) { 
				if (scope.Visible) {
					using (new GUILayout.HorizontalScope()) {
						Color rangeColor = new Color(Target.Data.Range.x, Target.Data.Range.y, Target.Data.Range.z);
						// Only RGB is kept from the picker; the alpha channel is dropped so w can
						// keep holding the packed bounds.
						rangeColor = EditorGUILayout.ColorField(rangeColor, GUILayout.MaxWidth(50f));

						Target.Data.Range.x = rangeColor.r;
						Target.Data.Range.y = rangeColor.g;
						Target.Data.Range.z = rangeColor.b;

						GUILayout.Space(14f);
						GUILayout.FlexibleSpace();

						EditorGUILayout.LabelField("Gradient", GUILayout.Width(60f));
						GUILayout.Space(7f);

						// Decodes w, for example 50.2 gives 50 and then 0.5 for the upper bound,
						// and about 0.2 for the lower bound.
						float actualSecondRange = Mathf.FloorToInt(Target.Data.Range.w);	// filter values
						float actualFirstRange = Target.Data.Range.w - actualSecondRange;	// decimal values
						actualSecondRange *= .01f;

						EditorGUILayout.MinMaxSlider(ref actualFirstRange, ref actualSecondRange, 0f, 1f);
						// Re-encodes the bounds, for example upper 0.5 and lower 0.2 give 50 + 0.2
						// = 50.2; the upper bound is floored to whole hundredths, while the lower
						// bound keeps float precision.
						Target.Data.Range.w = (Mathf.FloorToInt(actualSecondRange * 100f) + actualFirstRange);
						_debugRange = EditorGUILayout.Toggle(_debugRange, _debugRange ? Style.Eye : Style.EyeClosed, GUILayout.Width(15f));
					}
				}

				// Assigned after the contents are drawn; opening gives a zero w the default of 50,
				// which is lower 0 and upper 0.5, and closing zeroes the whole range so it is
				// stored as disabled.
				scope.OnVisibilityChanged = (bool opened) => {
					if (opened) {
						if (Target.Data.Range.w == 0) {
							Target.Data.Range.w = 50f;
						}
					} else {
						Target.Data.Range.x = 0;
						Target.Data.Range.y = 0;
						Target.Data.Range.z = 0;
						Target.Data.Range.w = 0;
					}
				};
			}
			GUILayout.Space(7f);
		}

		private void DrawMainSection(bool basic = false) {
			using (new GUILayout.VerticalScope()) {
				// Hue is clamped to -180 to 180 and rounded to whole degrees when set through the
				// slider; saturation and lightness can be typed above their slider maximum.
				this.DrawSlider(ref Target.Data.HueRotation, "Hue",			SliderHueBGStyle,		-180f,	180f,	clampMax: true,		roundValue: true);
				this.DrawSlider(ref Target.Data.Saturation, "Saturation",	SliderSatBGStyle,		0f,		2f,		clampMax: false,	roundValue: false);
				this.DrawSlider(ref Target.Data.Lightness, "Lightness",		SliderLightBGStyle,		-1f,	1f,		clampMax: false,	roundValue: false);

				// The bulk editor stops here, so only hue, saturation and lightness are editable
				// there.
				if (basic) { return; }

				GUILayout.Space(14f);
				this.DrawRange();
					
				// The label is rebuilt every pass with a short summary of non-default values, for
				// example "Advanced (r[0.76], i, s[0.5 BGR])" for ratio 0.756, inversion on and
				// half swap to blue, green, red.
				_fgcAdvanced.Label = "Advanced";
				string title = "";
				if (Target.Data.Ratio != 1f) {
					// Rounds to two decimals by scaling to an integer percent and back, so 0.756
					// shows as 0.76.
					title += "r[" + (Mathf.RoundToInt(Target.Data.Ratio * 100f) / 100f) + "]";
				}
				if (Target.Data.Inversion) {
					if (title.Length > 0) title += ", ";
					title += "i";
				}
				if (Target.Data.SwapRatio > 0f) {
					if (title.Length > 0) title += ", ";
					title += "s[" + (Mathf.RoundToInt(Target.Data.SwapRatio * 100f) / 100f) +
						(Target.Data.Swap.Length == 3 ?
							" " + ((ESwapColorPopup)Target.Data.Swap[0]).ToString().Substring(0, 1) +
							((ESwapColorPopup)Target.Data.Swap[1]).ToString().Substring(0, 1) +
							((ESwapColorPopup)Target.Data.Swap[2]).ToString().Substring(0, 1) : "") +
						"]";
					}
				if (title.Length > 0) {
					_fgcAdvanced.Label += " (" + title + ")";
				}

				using (var scope = new FadeGroupScope(_fgcAdvanced)) { 
					if (scope.Visible) {
						this.DrawSlider(ref Target.Data.Ratio, "Ratio", SliderAlphaBGStyle, 0f, 1f, clampMax: true, roundValue: false);

						Target.Data.Inversion = EditorGUILayout.ToggleLeft("Inversion", Target.Data.Inversion);

						GUILayout.Space(7f);
						this.DrawSlider(ref Target.Data.SwapRatio, "Swap", SliderAlphaBGStyle, 0f, 1f, clampMax: true, roundValue: false);
						// The channel mapping is hidden while the swap ratio is 0.
						if (Target.Data.SwapRatio > 0f) {

							using (new EditorGUILayout.HorizontalScope()) {
								GUILayout.FlexibleSpace();
							
								using (new EditorGUILayout.VerticalScope()) {
									GUILayout.Label("Red to", EditorStyles.miniLabel);
									GUILayout.Label("Green to", EditorStyles.miniLabel);
									GUILayout.Label("Blue to", EditorStyles.miniLabel);
								}

								GUILayout.Space(14f);
							
								using (new EditorGUILayout.VerticalScope()) {
									// Defaults to identity mapping when the stored swap array is
									// missing or does not have three entries.
									ESwapColorPopup[] swapPopup = new ESwapColorPopup[] {
											ESwapColorPopup.Red, ESwapColorPopup.Green, ESwapColorPopup.Blue
									};

									if (Target.Data.Swap != null && Target.Data.Swap.Length == 3) {
										swapPopup[0] = (ESwapColorPopup)Target.Data.Swap[0];
										swapPopup[1] = (ESwapColorPopup)Target.Data.Swap[1];
										swapPopup[2] = (ESwapColorPopup)Target.Data.Swap[2];
									}

									swapPopup[0] = (ESwapColorPopup)EditorGUILayout.EnumPopup(swapPopup[0], GUILayout.MaxWidth(50f));
									swapPopup[1] = (ESwapColorPopup)EditorGUILayout.EnumPopup(swapPopup[1], GUILayout.MaxWidth(50f));
									swapPopup[2] = (ESwapColorPopup)EditorGUILayout.EnumPopup(swapPopup[2], GUILayout.MaxWidth(50f));

									// A new array is always written back, which also fixes a
									// missing or short stored array once the swap section has been
									// shown.
									Target.Data.Swap = new int[] {
											(int)swapPopup[0],
											(int)swapPopup[1],
											(int)swapPopup[2]
									};
								}
							}
						}
					}
				}

				this.DrawCustomColorMatrices();
				this.DrawResult();
			}
		}

		private void InitMatricesList() {
			if (_customMatrices == null) {
				_customMatrices = new Dictionary<string, Mat4x4>();
				// Collects by reflection every public static field of CustomColorMatrix whose
				// value is a Mat4x4, using the field name as the display label.
				FieldInfo[] fields = ReflectionHelpers.GetType("EVLETEC.Wonderland.CustomColorMatrix").GetFields(BindingFlags.Public | BindingFlags.Static);
				foreach (FieldInfo field in fields) {
					if (field.GetValue(null) is Mat4x4 cm) { _customMatrices[field.Name] = cm; }
				}
			}
		}

		private void DrawCustomColorMatrices() {
			InitMatricesList();

			_fgcCustoms.Label = "Custom matrices"
				+ (Target.Data.Matrices.Count > 0 ?
					" (" + Target.Data.Matrices.Count + ")" : "");
			using (var scope = new FadeGroupScope(_fgcCustoms)) { 
				if (scope.Visible) {
					// Removal is deferred until after the loop so the indices stay valid while
					// rows are drawn; if several rows were flagged, the last one wins.
					int toRemove = -1;
					List<string> keysList = new List<string>();
					keysList.Add("Add a custom matrix");
					keysList = keysList.Concat(_customMatrices.Keys).ToList();

					for (int i = 0; i < Target.Data.Matrices.Count; i++) {
						string matrixName = "Unknown matrix";

						foreach (KeyValuePair<string, Mat4x4> entry in _customMatrices) {
							if (entry.Value.Equals(Target.Data.Matrices[i].Key)) {
								matrixName = entry.Key;
								break;
							}
						}

						using (new GUILayout.HorizontalScope(GUILayout.ExpandWidth(true))) {
							EditorGUILayout.LabelField(matrixName, GUILayout.MinWidth(100f));

							// The slider and the number field both edit the weight, and the field
							// result is clamped to 0 to 1.
							float newValue = GUILayout.HorizontalSlider(Target.Data.Matrices[i].Value, 0, 1,
								GUILayout.Width(75f));
							newValue = Mathf.Clamp(EditorGUILayout.FloatField(newValue, GUILayout.MaxWidth(40f)), 0f, 1f);
							if (newValue != Target.Data.Matrices[i].Value) {
								// A new SubMatrix with the same key and the new weight replaces
								// the entry instead of changing Value in place.
								Target.Data.Matrices[i] = new ScriptableColorMatrix.SubMatrix(Target.Data.Matrices[i].Key, newValue);
							
							}

							GUILayout.FlexibleSpace();

							if (EditorGUILayout.Toggle(false, new GUIStyle("OL Minus"), GUILayout.Width(15f))) {
								toRemove = i;
							}
						}
					}

					if (toRemove >= 0) {
						Target.Data.Matrices.RemoveAt(toRemove);
					}

					// The popup is always drawn at index 0, the placeholder, so it acts as a
					// one-shot menu; choosing any real entry appends that matrix with a weight of
					// 1.
					int customColorMatrixId = EditorGUILayout.Popup(0, keysList.ToArray());
					if (customColorMatrixId > 0) {
						Target.Data.Matrices.Add(new ScriptableColorMatrix.SubMatrix(_customMatrices[keysList[customColorMatrixId]], 1f));
					}
				}
			}
		}

		private void DrawResult() {
			using (var scope = new FadeGroupScope(_fgcResult)) { 
				if (scope.Visible) {
					// The matrix is generated again from the current data, so the table reflects
					// the edits made earlier in this pass.
					Mat4x4 newCM = Target.GenMatrix();

					string debugText = "";
					for (int i = 0; i < 4; i++) {
						using (new EditorGUILayout.HorizontalScope()) {
							GUILayout.Label(newCM.Matrix[i, 0].ToString());
							GUILayout.Label(newCM.Matrix[i, 1].ToString());
							GUILayout.Label(newCM.Matrix[i, 2].ToString());
							GUILayout.Label(newCM.Matrix[i, 3].ToString());

							if (debugText.Length > 0) {
								debugText += ",\n";
							}
							// Builds the same values as comma-separated rows joined by ",\n" for
							// the clipboard.
							debugText += newCM.Matrix[i, 0] + ", " + newCM.Matrix[i, 1] + ", "
										+ newCM.Matrix[i, 2] + ", " + newCM.Matrix[i, 3];
						}
					}

					using (new GUILayout.HorizontalScope()) {
						if (GUILayout.Button("Copy matrix")) {
							EditorGUIUtility.systemCopyBuffer = debugText;
						}
						if (GUILayout.Button("Save as file")) {
							string filename = EditorUtility.SaveFilePanel("Save ColorMatrix", Application.dataPath, "ColorMatrix.asset", "asset");
							// The path is empty when the dialog is cancelled; otherwise the
							// absolute project path is replaced with "Assets", because
							// AssetDatabase.CreateAsset takes a project-relative path.
							if (filename.Length > 0) {
								filename = filename.Replace(Application.dataPath, "Assets");

								// We need to clone this object and not to keep the reference
								// or else it will be affected by the editor's changes
								ScriptableColorMatrix newInstance = Target.Clone();
								AssetDatabase.CreateAsset(newInstance, filename);
								AssetDatabase.SaveAssets();
								AssetDatabase.Refresh();
								EditorUtility.FocusProjectWindow();
								Selection.activeObject = newInstance;
							}
						}
					}
				}
			}
		}

		#region Slider
		private static GUIStyle CreateSliderBG(string img) {
			GUIStyle style = new GUIStyle {
				padding = new RectOffset(0, 0, 0, 0),
				normal = { background = TextureUtility.GetEmbeddedIcon(img) }
			};
			return style;
		}

		private static GUIStyle CreateSliderThumb(string img) {
			GUIStyle style = new GUIStyle {
				padding = new RectOffset(6, 6, 10, 8),
				normal = { background = TextureUtility.GetEmbeddedIcon(img) }
			};
			return style;
		}

		private static GUIStyle _sliderThumbStyle;
		private GUIStyle SliderThumbStyle {
			get {
				// The styles are static and shared across inspectors; each one is rebuilt when it
				// is missing or when its background texture has been destroyed or not loaded.
				if (_sliderThumbStyle == null || _sliderThumbStyle.normal.background == null) {
					_sliderThumbStyle = CreateSliderThumb("ColorMatrix_sliderThumb");
				}
				return _sliderThumbStyle;
			}
		}

		private static GUIStyle _sliderHueBGStyle;
		private GUIStyle SliderHueBGStyle {
			get {
				if (_sliderHueBGStyle == null || _sliderHueBGStyle.normal.background == null) {
					_sliderHueBGStyle = CreateSliderBG("ColorMatrix_sliderHue");
				}
				return _sliderHueBGStyle;
			}
		}

		private static GUIStyle _sliderSatBGStyle;
		private GUIStyle SliderSatBGStyle {
			get {
				if (_sliderSatBGStyle == null || _sliderSatBGStyle.normal.background == null) {
					_sliderSatBGStyle = CreateSliderBG("ColorMatrix_sliderSat");
				}
				return _sliderSatBGStyle;
			}
		}

		private static GUIStyle _sliderLightBGStyle;
		private GUIStyle SliderLightBGStyle {
			get {
				if (_sliderLightBGStyle == null || _sliderLightBGStyle.normal.background == null) {
					_sliderLightBGStyle = CreateSliderBG("ColorMatrix_sliderLight");
				}
				return _sliderLightBGStyle;
			}
		}

		private static GUIStyle _sliderAlphaBGStyle;
		private GUIStyle SliderAlphaBGStyle {
			get {
				if (_sliderAlphaBGStyle == null || _sliderAlphaBGStyle.normal.background == null) {
					_sliderAlphaBGStyle = CreateSliderBG("ColorMatrix_sliderAlpha");
				}
				return _sliderAlphaBGStyle;
			}
		}

		private static GUIStyle _sliderRangesBGStyle;
		private GUIStyle SliderRangesBGStyle {
			get {
				if (_sliderRangesBGStyle == null || _sliderRangesBGStyle.normal.background == null) {
					_sliderRangesBGStyle = CreateSliderBG("ColorMatrix_sliderRanges");
				}
				return _sliderRangesBGStyle;
			}
		}

		/// <summary>
		/// The number field takes priority over the slider, so a typed value is never overwritten
		/// by the slider position in the same pass.
		/// </summary>
		private void DrawSlider(ref float value, string title, GUIStyle bg, float min, float max, bool clampMax = true, bool roundValue = true) {
			float newEditableValue;
			using (new EditorGUILayout.HorizontalScope()) {
				GUILayout.Label(title, GUILayout.Width(65f));
				GUILayout.FlexibleSpace();
				if (clampMax) {
					newEditableValue = Mathf.Clamp(EditorGUILayout.FloatField(value, GUILayout.Width(50f)), min, max);
				} else {
					// Without clampMax only the minimum is enforced, so for example saturation can
					// be typed as 3 while the slider tops out at 2.
					newEditableValue = Mathf.Max(EditorGUILayout.FloatField(value, GUILayout.Width(50f)), min);
				}
			}
			// The slider shows at most max, so a typed 3 with max 2 displays the thumb at 2.
			float newSliderValue = GUILayout.HorizontalSlider(Mathf.Min(value, max), min, max,
				bg, SliderThumbStyle
			);

			if (newEditableValue != value) {
				value = newEditableValue;
			}
			else if (newEditableValue <= max && newSliderValue != value) {
				value = roundValue ? Mathf.Round(newSliderValue) : newSliderValue;
			}

			GUILayout.Space(7f);
		}
		#endregion

		private void ApplyColorMatrix(Mat4x4 matrix) {
			// Sends a single matrix through the shader's matrix array and sets the count to 1,
			// relying on Mat4x4 converting to Matrix4x4.
			_cmPreviewMaterial.SetMatrixArray("_ColorMatrices", new Matrix4x4[1] { matrix });
			_cmPreviewMaterial.SetFloat("_MatrixCount", 1);
			_cmPreviewMaterial.SetFloat("_DebugCM", _debugRange ? 1 : 0);
		}

		private Color GetColor(Color c, Mat4x4 cm, bool debug = false) {
			// Treats the color as a row vector times the matrix, with row 3 acting as a
			// translation, so an identity matrix returns the color unchanged.
			float r = c.r * cm.Matrix[0, 0] + c.g * cm.Matrix[1, 0] + c.b * cm.Matrix[2, 0] + cm.Matrix[3, 0];
			float g = c.r * cm.Matrix[0, 1] + c.g * cm.Matrix[1, 1] + c.b * cm.Matrix[2, 1] + cm.Matrix[3, 1];
			float b = c.r * cm.Matrix[0, 2] + c.g * cm.Matrix[1, 2] + c.b * cm.Matrix[2, 2] + cm.Matrix[3, 2];

			if (cm.Matrix[3, 3] > 0.001f) {
				// assume that range is unstable if Vector4.w equals 0, which disable range computing
				// note : we don't need to clamp, it should be already clamped in the shader
				float ratio = GetRatioColorRange(c, cm.Matrix.GetColumn(3));
				if (debug) {
					return new Color(ratio, 0, 0);
				}
				// Blends from the original color at ratio 0 to the transformed color at ratio 1.
				return new Color(
					c.r * (1 - ratio) + r * ratio,
					c.g * (1 - ratio) + g * ratio,
					c.b * (1 - ratio) + b * ratio
				);
			}
			return new Color(r, g, b);
		}

		private float GetEuclideanDistance(Color color1, Color color2) {
			return Mathf.Sqrt(Mathf.Pow(color2.r - color1.r, 2) + Mathf.Pow(color2.g - color1.g, 2) + Mathf.Pow(color2.b - color1.b, 2));
		}
		
		private float GetRatioColorRange(Color colorRGB, Vector4 filter) {
			// Decodes the packed w, for example 50.2 gives upper 0.5 and lower about 0.2.
			float filterMax = Mathf.Floor(filter.w);
			float filterMin = filter.w - filterMax;
			filterMax *= 0.01f;

			// The RGB distance to the range color is clamped to 0 to 1 and then mapped so that a
			// distance at or below the lower bound gives 1 and one at or above the upper bound
			// gives 0. For example, a distance of 0.35 gives (0.35 - 0.2) / 0.3 = 0.5, and the
			// result is 0.5.
			float distance = Mathf.Clamp(GetEuclideanDistance(colorRGB, filter), 0, 1);
			distance = Mathf.Clamp(distance - filterMin, 0, 1);
			distance = Mathf.Clamp(distance / (filterMax - filterMin), 0, 1);
			return 1.0f - distance;
		}
		#endregion

		/// <summary>
		/// The values are stored as ints in Data.Swap, and the first letter of each name is used in
		/// the summary labels.
		/// </summary>
		private enum ESwapColorPopup {
			Red = 0,
			Green = 1,
			Blue = 2
		};
	}
}
