/*
 * Picks a graphics quality profile for the running device once, at startup, and applies its target
 * frame rate, screen resolution, MSAA and graphics tier. GraphicLevelManager is a singleton that
 * survives scene loads and reads the profiles and lookup tables from a GraphicLevels asset.
 * GraphicLevel holds one profile and says which device, GPU or graphics API it matches. A
 * profile's enum fields serve as indices into the asset's fpsTargetValues and resolutionSizes
 * arrays, so those arrays must cover every value in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace Pellabex.Parzival.Graphics {
	public class GraphicLevelManager : MonoBehaviour {
		[SerializeField] private GraphicLevels levelConfig;

		[Header("Debug"), SerializeField] private bool showGui;

		private GraphicLevel selectGraphicLevel;

		private StringBuilder stringBuilder;

		public static GraphicLevelManager Instance { get; private set; }

		private void Awake() {
			// A second manager destroys its whole GameObject, so any other components on that
			// object go with it.
			if (Instance == null) {
				Instance = this;
			} else {
				Object.Destroy(gameObject);
				return;
			}

			Object.DontDestroyOnLoad(gameObject);
			selectGraphicLevel = SelectGraphicLevel();
			// SelectGraphicLevel can return null when no Default entry exists, and SetGraphicLevel
			// is then skipped.
			if (selectGraphicLevel != null) {
				SetGraphicLevel(selectGraphicLevel);
			}
		}

		private void SetGraphicLevel(GraphicLevel graphicLevel) {
			Application.targetFrameRate = GetFps(graphicLevel.fpsTarget);

			// Ultra, or any orientation other than the four listed, keeps the current screen size.
			var height = UnityEngine.Screen.height;
			var width = UnityEngine.Screen.width;
			if (graphicLevel.maxResolution != GraphicMaxResolution.Ultra) {
				if (UnityEngine.Screen.orientation == ScreenOrientation.LandscapeLeft  ||
				    UnityEngine.Screen.orientation == ScreenOrientation.LandscapeRight)
				{
					var aspectRatio = (float) UnityEngine.Screen.width / UnityEngine.Screen.height;
					// The short side is capped to the table size and the long side follows the
					// current aspect ratio: a 2000x1000 landscape screen with a size of 720
					// becomes 1440x720.
					height = levelConfig.resolutionSizes[(int) graphicLevel.maxResolution];
					width = Mathf.CeilToInt(height * aspectRatio);
				} else if (UnityEngine.Screen.orientation == ScreenOrientation.Portrait ||
				           UnityEngine.Screen.orientation == ScreenOrientation.PortraitUpsideDown)
				{
					var aspectRatio = (float) UnityEngine.Screen.height / UnityEngine.Screen.width;
					width = levelConfig.resolutionSizes[(int) graphicLevel.maxResolution];
					height = Mathf.CeilToInt(width * aspectRatio);
				}
			}

			// Fullscreen is always requested.
			UnityEngine.Screen.SetResolution(width, height, true);
			// The stored level is doubled into a sample count: 1 gives 2x, 2 gives 4x, and 0
			// leaves MSAA off.
			QualitySettings.antiAliasing = graphicLevel.msaaLevelLevel * 2;
			UnityEngine.Graphics.activeTier = graphicLevel.graphicsAndShaderTier;
		}

		/// <summary>
		/// Repeats the resolution rule of SetGraphicLevel but hands the size back through out
		/// parameters without applying it.
		/// </summary>
		private void GetResolution(out int width, out int height, GraphicMaxResolution maxResolution) {
			if (maxResolution != GraphicMaxResolution.Ultra) {
				if (UnityEngine.Screen.orientation == ScreenOrientation.LandscapeLeft ||
				    UnityEngine.Screen.orientation == ScreenOrientation.LandscapeRight) {
					var aspectRatio = (float)UnityEngine.Screen.width / UnityEngine.Screen.height;
					height = levelConfig.resolutionSizes[(int)maxResolution];
					width = Mathf.CeilToInt(height * aspectRatio);
					return;
				} else if (UnityEngine.Screen.orientation == ScreenOrientation.Portrait ||
				           UnityEngine.Screen.orientation == ScreenOrientation.PortraitUpsideDown) {
					var aspectRatio = (float)UnityEngine.Screen.height / UnityEngine.Screen.width;
					width = levelConfig.resolutionSizes[(int)maxResolution];
					height = Mathf.CeilToInt(width * aspectRatio);
					return;
				}
			}

			height = UnityEngine.Screen.height;
			width = UnityEngine.Screen.width;
		}

		private int GetFps(GraphicFpsTarget fpsTarget) {
			// The enum value is the array index, so the table must have an entry for each
			// GraphicFpsTarget value used by a profile.
			return levelConfig.fpsTargetValues[(int) fpsTarget];
		}

		/// <summary>
		/// Matches in priority order: exact device model, then GPU name, both compared
		/// case-insensitively in the current culture, then graphics API, then the first Default
		/// entry. Within each pass the first match in list order wins, so the order of entries in
		/// the asset matters.
		/// </summary>
		private GraphicLevel SelectGraphicLevel() {
			var levels = levelConfig.levels;
			var graphicLevel =
				levels.FirstOrDefault(lvl => lvl.type == GraphicLevelType.Device
				                             && string.Equals(lvl.name, SystemInfo.deviceModel,
					                             StringComparison.CurrentCultureIgnoreCase));
			if (graphicLevel != null) {
				return graphicLevel;
			}

			graphicLevel =
				levels.FirstOrDefault(lvl => lvl.type == GraphicLevelType.Gpu
				                             && string.Equals(lvl.name, SystemInfo.graphicsDeviceName,
					                             StringComparison.CurrentCultureIgnoreCase));
			if (graphicLevel != null) {
				return graphicLevel;
			}

			graphicLevel =
				levels.FirstOrDefault(lvl => lvl.type == GraphicLevelType.Api
				                             && lvl.graphicsDeviceType == SystemInfo.graphicsDeviceType);
			if (graphicLevel != null) {
				return graphicLevel;
			}

			return levels.FirstOrDefault(lvl => lvl.type == GraphicLevelType.Default
			);
		}

		/// <summary>
		/// Debug overlay listing the SystemInfo values that profiles are matched against, plus the
		/// chosen profile; the StringBuilder is reused and cleared on each call because OnGUI can
		/// run several times per frame.
		/// </summary>
		private void OnGUI() {
			if (!showGui) {
				return;
			}

			if (stringBuilder == null) {
				stringBuilder = new StringBuilder();
			}
			stringBuilder.Length = 0;
			stringBuilder
				.Append("deviceModel: ").Append(SystemInfo.deviceModel).AppendLine()
				.Append("deviceName: ").Append(SystemInfo.deviceName).AppendLine()
				.Append("graphicsDeviceID: ").Append(SystemInfo.graphicsDeviceID).AppendLine()
				.Append("graphicsDeviceName: ").Append(SystemInfo.graphicsDeviceName).AppendLine()
				.Append("graphicsDeviceType: ").Append(SystemInfo.graphicsDeviceType).AppendLine()
				.Append("graphicsDeviceVersion: ").Append(SystemInfo.graphicsDeviceVersion).AppendLine()
				.Append("graphicsDeviceVendor: ").Append(SystemInfo.graphicsDeviceVendor).AppendLine()
				.Append("graphicsDeviceVendorID: ").Append(SystemInfo.graphicsDeviceVendorID).AppendLine()
				.Append("graphicsShaderLevel: ").Append(SystemInfo.graphicsShaderLevel).AppendLine()
				;
			if (selectGraphicLevel != null) {
				stringBuilder
					.Append("name: ").Append(selectGraphicLevel.name).AppendLine()
					.Append("type: ").Append(selectGraphicLevel.type).AppendLine()
					.Append("gdt: ").Append(selectGraphicLevel.graphicsDeviceType).AppendLine();
			}

			GUI.Label(new Rect(10, 10, 800, 800), stringBuilder.ToString());
		}
	}

	[CreateAssetMenu(fileName = "GraphicQualityLevels", menuName = "Graphics/Quality", order = 1)]
	public class GraphicLevels : ScriptableObject {
		public List<GraphicLevel> levels;

		/// <summary>
		/// Indexed by GraphicFpsTarget and GraphicMaxResolution values; the lengths given here are
		/// only the defaults for a new asset.
		/// </summary>
		public int[] fpsTargetValues = new int[2];
		public int[] resolutionSizes = new int[3];
	}

	[Serializable]
	public class GraphicLevel : IComparable<GraphicLevel> {
		public string name;
		public GraphicLevelType type = GraphicLevelType.Device;
		public GraphicsDeviceType graphicsDeviceType = GraphicsDeviceType.Null;
		public GraphicFpsTarget fpsTarget = GraphicFpsTarget.High;
		public GraphicMaxResolution maxResolution = GraphicMaxResolution.High;
		public GraphicsTier graphicsAndShaderTier = GraphicsTier.Tier3;
		/// <summary>
		/// Half the MSAA sample count; see SetGraphicLevel.
		/// </summary>
		public int msaaLevelLevel;
		public bool shadows;
		public bool reflections;
		public bool normalMap;

		/// <summary>
		/// Orders profiles by type and then by ordinal name, with null sorting before any profile;
		/// SelectGraphicLevel does not use this order.
		/// </summary>
		public int CompareTo(GraphicLevel other) {
			if (ReferenceEquals(this, other)) {
				return 0;
			}

			if (ReferenceEquals(null, other)) {
				return 1;
			}

			var typeComparison = type.CompareTo(other.type);
			if (typeComparison != 0) {
				return typeComparison;
			}

			return string.Compare(name, other.name, StringComparison.Ordinal);
		}
	}
}
