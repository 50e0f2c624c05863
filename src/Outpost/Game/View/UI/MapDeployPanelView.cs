/*
 * Runs the pre-match deployment map. Init subscribes to server messages and disables the game
 * camera. SetPath draws the drop path, scrolls the map from origin to target while the path area
 * slides along, and arms a one-shot tap handler that sends the tapped landing point. Deployment
 * messages update the left-to-deploy counter, place teammate markers, and destroy the panel once
 * the user's own mercenary has landed. OnDestroy undoes the subscriptions and re-enables the
 * camera.
 */
using System.Collections.Generic;
using System.IO;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Net;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using Pellabex.Senso.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
	public class MapDeployPanelView : BaseUIView
	{
		[SerializeField] private ScrollRect mapScrollRect;
		[SerializeField] private RectTransform mapRectTransform;
		[SerializeField] private UIPointerClickHandler mapUIPointerClickHandler;
		[SerializeField] private GameObject pathGameObject;
		[SerializeField] private RectTransform pathRectTransform;
		[SerializeField] private RectTransform pathAreaRectTransform;
		[SerializeField] private RectTransform helicopterBladeRectTransform;
		[SerializeField] private TMP_Text deployUserLeftCountText;
		[SerializeField] private RectTransform headerRectTransform;
		[SerializeField] private RectTransform userDeployContainerRectTransform;
		[SerializeField] private TMP_Text footerText;
		[SerializeField] private GameObject userDeployPrefabGameObject;
		[SerializeField] private GameObject teamUserDeployPrefabGameObject;

		/// <summary>
		/// One world unit on the map image is 32 UI pixels; every world/map conversion below
		/// multiplies or divides by this.
		/// </summary>
		private const float MapPixelsPerUnit = 32f;
		private const float MapUnitsPerPixel = 1f / MapPixelsPerUnit;

		private CMArena cMArena;
		private Map map;
		private uint mapWidth = 80;
		private uint mapHeight = 100;
		private uint totalMercenaryCount;
		private uint deployCount;

		private GoTweenFlow tween;

		/// <summary>
		/// Must run before SetPath: the map size copied here feeds every coordinate conversion, and
		/// the counter starts at totalMercenaryCount.
		/// </summary>
		public void Init(string id, BaseUIView parent, CMArena cMArena, Map map, uint totalMercenaryCount)
		{
			base.Init(id, parent);

			this.cMArena = cMArena;
			this.map = map;

			mapWidth = (uint) this.map.Width;
			mapHeight = (uint) this.map.Height;

			this.totalMercenaryCount = totalMercenaryCount;

			pathGameObject.SetActive(false);

			LocalisationManager.ApplyLocaleId(footerText, "map_deploy_footer");

			RefreshDeployUserLeftCount();

			TatamiClient tatamiClient = GameController.Instance.TatamiClient;
			tatamiClient.MessageReceived += TatamiClientOnMessageReceived;

			Camera.GameCamera.Instance.Disable();
		}

		/// <summary>
		/// Only DeploymentPosition is handled; it carries an Int32 mercenary id followed by a
		/// Point, read in that order, and unknown ids are dropped after their bytes are read.
		/// </summary>
		private void TatamiClientOnMessageReceived(TatamiClient source, ushort type, BinaryReader binaryReader)
		{
			switch ((ServerMessageCode) type)
			{
				case ServerMessageCode.DeploymentPosition:
					int id = binaryReader.ReadInt32();
					Point position = binaryReader.ReadPoint();

					Mercenary mercenary = GameController.Instance.Game.GetMercenary(id);
					if (mercenary != null)
					{
						// A teammate gets a marker at its landing point; the user's own landing
						// ends the deploy phase by destroying this panel, whose OnDestroy restores
						// the camera.
						if (GameController.Instance.IsUserMercenaryTeam(mercenary.TeamIndex))
						{
							if (GameController.Instance.IsUserMercenary(mercenary))
							{
								Destroy(gameObject);
							}
							else
							{
								ShowTeamUserDeploy(position, id);
							}
						}

						// Runs for every known mercenary of any team, so the counter counts all
						// deployments; Unity's Destroy is deferred to later in the frame, so this
						// still runs after the user's own landing.
						ShowUserDeploy(id);
					}

					break;
			}
		}

		[UsedImplicitly]
		public void SetPath(Point origin, Point target, float radius, float duration)
		{
			pathRectTransform.anchoredPosition = WorldPositionToMapAnchoredPosition(origin);
			// Area diameter in pixels: radius 3 gives 3 * 2 * 32 = 192.
			pathAreaRectTransform.sizeDelta = Vector2.one * radius * 2f * MapPixelsPerUnit;
			// Turns the path's local up axis toward target: a target in +Z gives atan2(0,
			// negative) = 180°, so -(180 + 180) = -360°, no turn; a target in +X gives
			// atan2(negative, 0) = -90°, so -90°, a clockwise quarter turn.
			pathRectTransform.eulerAngles = new Vector3(0f, 0f, -(Mathf.Atan2(origin.X - target.X, origin.Z - target.Z) * Mathf.Rad2Deg + 180f));

			pathGameObject.SetActive(true);

			DestroyTween();

			mapScrollRect.horizontal = false;
			mapScrollRect.vertical = false;

			Vector2 originScrollNormalisedPos = WorldPositionToScrollRectNormalizedPosition(origin);
			Vector2 targetScrollNormalisedPos = WorldPositionToScrollRectNormalizedPosition(target);

			mapScrollRect.horizontalNormalizedPosition = originScrollNormalisedPos.x;
			mapScrollRect.verticalNormalizedPosition = originScrollNormalisedPos.y;

			GoEaseType easeType = GoEaseType.Linear;

			tween = new GoTweenFlow();

			GoTween horizontalScrollTween = Go.to(mapScrollRect, duration, new GoTweenConfig()
				.floatProp("horizontalNormalizedPosition", Mathf.Clamp01(targetScrollNormalisedPos.x))
				.setEaseType(easeType));

			GoTween verticalScrollTween = Go.to(mapScrollRect, duration, new GoTweenConfig()
				.floatProp("verticalNormalizedPosition", Mathf.Clamp01(targetScrollNormalisedPos.y))
				.setEaseType(easeType));

			float pathDistance = Point.DistanceXZ(origin, target);

			// Moves along the rotated path's local up axis, so after duration the area sits
			// pathDistance world units from origin, at target.
			GoTween pathTween = Go.to(pathAreaRectTransform, duration, new GoTweenConfig()
				.vector2Prop("anchoredPosition", new Vector2(0f, pathDistance * MapPixelsPerUnit))
				.setEaseType(easeType));

			tween.insert(0f, horizontalScrollTween);
			tween.insert(0f, verticalScrollTween);
			tween.insert(0f, pathTween);

			tween.play();
			tween.setOnCompleteHandler(eventTweenFlow => { OnTweenComplete(eventTweenFlow); });

			mapUIPointerClickHandler.PointerDown += MapUiPointerClickHandlerOnPointerDown;
		}

		/// <summary>
		/// Accepts a press only when the event system's raycast hits an object named Area, then
		/// unsubscribes and sends the pressed map point, converted to world coordinates, as the
		/// deployment request; a press elsewhere leaves the handler armed.
		/// </summary>
		private void MapUiPointerClickHandlerOnPointerDown(PointerEventData pointerEventData, Vector2 localAnchoredPosition)
		{
			PointerEventData eventData = pointerEventData;
			eventData.position = pointerEventData.position;

			var raycastResults = new List<RaycastResult>();
			EventSystem.current.RaycastAll(eventData, raycastResults);

			// check if mouse is is on the first layer for the path area
			bool inPathArea = false;
			foreach (var raycastResult in raycastResults)
			{
				if (raycastResult.gameObject.name == "Area")
				{
					inPathArea = true;
					break;
				}
			}

			if (!inPathArea)
				return;

			mapUIPointerClickHandler.PointerDown -= MapUiPointerClickHandlerOnPointerDown;

			Point worldPosition = MapAnchoredPositionToWorldPosition(localAnchoredPosition);

			TatamiClient tatamiClient = GameController.Instance.TatamiClient;
			if (tatamiClient == null)
			{
				return;
			}

			tatamiClient.SendBinary(TatamiMessage.GetDeploymentPositionMessage(worldPosition));
		}

		private void OnTweenComplete(AbstractGoTween tween)
		{
			DestroyTween();
		}

		/// <summary>
		/// Counts one deployment, drops in a marker that slides 120 pixels down while fading out
		/// over one second, and refreshes the counter; entityId is not used.
		/// </summary>
		public void ShowUserDeploy(int entityId)
		{
			deployCount++;

			RectTransform rectTransform = userDeployPrefabGameObject.InstantiateGameObjectWithComponent<RectTransform>(userDeployPrefabGameObject.name, userDeployContainerRectTransform, false);

			GoTween fadeTween = Go.to(rectTransform, 1f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y - 120f)));
			rectTransform.GetComponent<Image>().CrossFadeAlpha(0f, 1f, true);

			fadeTween.setOnCompleteHandler(OnUserDeployTweenComplete);

			RefreshDeployUserLeftCount();
		}

		/// <summary>
		/// The tween's target is the marker's RectTransform, so destroying its GameObject removes
		/// the finished marker.
		/// </summary>
		private void OnUserDeployTweenComplete(AbstractGoTween abstractGoTween)
		{
			GoTween tween = abstractGoTween as GoTween;
			Component target = tween?.target as Component;
			if (target != null)
				Destroy(target.gameObject);
		}

		public void ShowTeamUserDeploy(Point position, int entityId)
		{
			// Teammate markers are children of the map, so they scroll with it and share the
			// path's anchored coordinates.
			RectTransform rectTransform = teamUserDeployPrefabGameObject.InstantiateGameObjectWithComponent<RectTransform>(teamUserDeployPrefabGameObject.name, mapRectTransform, false);

			rectTransform.anchoredPosition = WorldPositionToMapAnchoredPosition(position);

			// move the path to front
			pathGameObject.transform.SetAsLastSibling();
		}

		private void RefreshDeployUserLeftCount()
		{
			LocalisationManager.ApplyFormattedLocaleId(deployUserLeftCountText, "map_deploy_left_count", totalMercenaryCount - deployCount);
		}

		/// <summary>
		/// Anchored positions are centred on the map image with half a unit of offset: on an
		/// 80-wide map, X = 40 gives (-40 + 40 - 0.5) * 32 = -16; the inverse below gives -16 / 32
		/// + 40 + 0.5 = 40 again.
		/// </summary>
		private Vector2 WorldPositionToMapAnchoredPosition(Point worldPosition)
		{
			float x = -(mapWidth / 2f) + worldPosition.X - 0.5f;
			float y = -(mapHeight / 2f) + worldPosition.Z - 0.5f;

			x *= MapPixelsPerUnit;
			y *= MapPixelsPerUnit;

			return new Vector2(x, y);
		}

		private Point MapAnchoredPositionToWorldPosition(Vector2 anchoredPosition)
		{
			float x = anchoredPosition.x / MapPixelsPerUnit + mapWidth / 2f + 0.5f;
			float z = anchoredPosition.y / MapPixelsPerUnit + mapHeight / 2f + 0.5f;

			return new Point(x, 0f, z);
		}

		/// <summary>
		/// X = 39.5 on an 80-wide map gives 40 / 80 = 0.5, the middle of the scroll range.
		/// </summary>
		private Vector2 WorldPositionToScrollRectNormalizedPosition(Point worldPosition)
		{
			float x = (worldPosition.X + 0.5f) / mapWidth;
			float y = (worldPosition.Z + 0.5f) / mapHeight;

			return new Vector2(x, y);
		}

		private Vector2 MapAnchoredPositionToScrollRectNormalizedPosition(Vector2 anchoredPosition)
		{
			return WorldPositionToScrollRectNormalizedPosition(MapAnchoredPositionToWorldPosition(anchoredPosition));
		}

		private void Update()
		{
			helicopterBladeRectTransform.Rotate(0f, 0f, 100f);
		}

		private void DestroyTween()
		{
			if (tween == null)
				return;

			tween.destroy();
			tween = null;

			mapScrollRect.horizontal = true;
			mapScrollRect.vertical = true;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			DestroyTween();

			mapUIPointerClickHandler.PointerDown -= MapUiPointerClickHandlerOnPointerDown;

			TatamiClient tatamiClient = GameController.Instance.TatamiClient;
			if (tatamiClient == null)
				return;

			tatamiClient.MessageReceived -= TatamiClientOnMessageReceived;
			Camera.GameCamera.Instance.Enable();
		}
	}
}
