/*
 * Drives the main camera during a battle. At construction it builds a 16-entry table of camera
 * poses indexed by a direction bitmask, schedules one plan node per enemy in wait-time order, and
 * registers itself as a task on the current coroutine processor. ZoomIn and ZoomOut run eased
 * coroutines that turn the camera toward a point and change its position or orthographic size. On
 * the way out they restore the pose saved by BackupCameraParameters. The plan, interpolation and
 * coroutine fields together decide IsFinished, and Cancel tears all three down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priratix;
using UnityEngine;


namespace Forest
{
	public class GameCameraController : IAction, ICancelableAction, ITask
	{
		///////////////////////////////////////////////////////////////////////
		// 型の定義: CameraControlNode

		private class CameraControlNode
		{
			public float         timing;
			/// <summary>
			/// Bitmask of directions to frame. It starts as the mask computed when the node is
			/// appended, and later enemies can OR more bits into it through SetCameraLocation.
			/// </summary>
			public int           location;
			public Direction     direction;


			public CameraControlNode(float timing, int loc, Direction dir)
			{
				// Negative times are clamped to zero. Clamping keeps the plan's timings in
				// non-decreasing order, which the backward scans depend on.
				this.timing = timing > 0 ? timing : 0;
				this.location = loc;
				this.direction = dir;
			}
		}


		///////////////////////////////////////////////////////////////////////
		// 型の定義: CameraParameter

		private struct CameraParameter
		{
			public Vector3          position;
			public Quaternion       rotation;
			public float            size;


			public CameraParameter(Vector3 pos, Vector3 rot, float size)
			{
				this.position = pos;
				this.rotation = Quaternion.Euler(rot);
				this.size = size;
			}


			public CameraParameter(Vector3 pos, Quaternion rot, float size)
			{
				this.position = pos;
				this.rotation = rot;
				this.size = size;
			}
		}


		///////////////////////////////////////////////////////////////////////
		// 変数の定義

		private int                         location;

		private CameraControlNode           currentNode;
		/// <summary>
		/// Nodes are kept in non-decreasing timing order, and GetCameraLocation and
		/// SetCameraLocation stop at the first node earlier than their threshold. The plan is
		/// non-null until Cancel, so IsFinished stays false until then.
		/// </summary>
		private LinkedList<CameraControlNode> plan;

		/// <summary>
		/// Indexed directly by a direction mask, so every mask used with it must fall in 0 to 15.
		/// </summary>
		private CameraParameter[]           paramTable;
		/// <summary>
		/// Set by MoveCamera. While it is non-null, UpdateCameraParameters reads its current value
		/// instead of the table entry.
		/// </summary>
		private Interpolation<CameraParameter> interp;
		private CoroutineProcessor          coroutine;
		/// <summary>
		/// True between ZoomIn and the next ZoomOut.
		/// </summary>
		private bool                        zooming;


		/// <summary>
		/// カメラの制御が失敗した場合に強制的にリセットするまでにかかる時間を取得または設定します。
		/// </summary>
		private float  cameraResetTimer;


		/// <summary>
		/// Pose saved by BackupCameraParameters and restored by the ZoomOut routines.
		/// </summary>
		private Vector3         cameraPosBackup;
		private Quaternion      cameraRotBackup;
		private float           cameraFovBackup;


		///////////////////////////////////////////////////////////////////////
		// インスタンスの初期化

		public GameCameraController()
		{
			this.paramTable = this.MakeParameterTable();

			this.MakeExecutionPlan();

			CoroutineProcessor.AppendTaskToCurrent(this);
		}


		public void Update()
		{
			// Every call forces the mask to 15, whose table entry is the camera pose captured when
			// the table was built.
			this.location = 15; //全部

			if (this.currentNode == null) {
				return;
			}
			if (this.zooming) {
				return;
			}
		}


		public void Cancel()
		{
			// Dropping the plan is what lets IsFinished become true; nothing else in this class
			// clears it.
			this.plan = null;
			if (this.interp != null) {
				this.interp.Cancel();
			}
			if (this.coroutine != null && !this.coroutine.IsFinished) {
				this.coroutine.Cancel();
			}
		}


		/// <summary>
		/// プロセスが終了しているかどうか調べます．
		/// </summary>
		public bool IsFinished
		{
			get
			{
				// Finished only when no interpolation or coroutine is still running and Cancel has
				// dropped the plan.
				if (this.interp != null && !this.interp.IsFinished) {
					return false;
				}
				if (this.coroutine != null && !this.coroutine.IsFinished) {
					return false;
				}
				if (this.plan != null) {
					return false;
				}
				return true;
			}
		}


		public IAction ZoomIn(Vector3 position, float time)
		{
			// When the game is not running, nothing moves and the shared Nop action is returned,
			// so callers can wait on the result either way.
			if (!GameManager.Instance.IsRunning) {
				return Nop.Instance;
			}
			// Only one zoom coroutine runs at a time. The previous one is canceled before the
			// backup is taken, so the backup records wherever that coroutine left the camera.
			if (this.coroutine != null && !this.coroutine.IsFinished) {
				this.coroutine.Cancel();
				this.coroutine = null;
			}

			// Backup current camera parameters
			this.BackupCameraParameters();

			// Orthographic cameras zoom by shrinking orthographicSize, while perspective cameras
			// move toward the target.
			if (GlobalView.Instance.MainCamera.orthographic) {
				this.coroutine = new CoroutineProcessor(this.ZoomInCamera_Ortho(position, time));
			} else {
				this.coroutine = new CoroutineProcessor(this.ZoomInCamera_Perspective(position, time));
			}

			this.zooming = true;

			return this.coroutine;
		}


		/// <summary>
		/// No backup is taken here. The camera returns to the pose saved by the last ZoomIn, or by
		/// MakeExecutionPlan if no zoom has run yet.
		/// </summary>
		public IAction ZoomOut(float time)
		{
			if (!GameManager.Instance.IsRunning) {
				return Nop.Instance;
			}
			if (this.coroutine != null && !this.coroutine.IsFinished) {
				this.coroutine.Cancel();
				this.coroutine = null;
			}

			if (GlobalView.Instance.MainCamera.orthographic) {
				this.coroutine = new CoroutineProcessor(this.ZoomOutCamera_Ortho(time));
			} else {
				this.coroutine = new CoroutineProcessor(this.ZoomOutCamera_Perspective(time));
			}

			this.zooming = false;

			return this.coroutine;
		}


		private void MakeExecutionPlan()
		{
			var gm = GameManager.Instance;
			this.plan = new LinkedList<CameraControlNode>();
			// Enemies are visited by ascending WaitTimer, so each appended node is no earlier than
			// the nodes before it.
			foreach (var enemy in gm.Enemies.OrderBy(e => e.WaitTimer)) {
				enemy.Damaged += this.OnDamaged;
				// 反対側から攻めてくるやつは反対側を見る
				var time = enemy.WaitTimer - 2f;
				// tm is WaitTimer minus 6, a window four units before this node's timing. For
				// WaitTimers 10 and 13, the nodes land at 8 and 11, and the second window starts
				// at 7, so both nodes get both direction bits. A third enemy at 20 gets node 18
				// with window 14; the scan stops at node 11, and that node keeps only its own bit.
				var tm = time - 4.0f;
				var loc = this.GetCameraLocation(this.plan, tm);
				loc |= 1 << (int)Priratix.DirectionHelper.Reverse(enemy.Direction);
				// The merged mask is pushed back into every node in the window, so overlapping
				// nodes share one framing.
				this.SetCameraLocation(this.plan, tm, loc);
				var node = new CameraControlNode(time, loc, Priratix.DirectionHelper.Reverse(enemy.Direction));
				this.plan.AddLast(node);

			}
			// Resets runtime state and saves the starting pose, which ZoomOut restores if no
			// ZoomIn ran first.
			this.location = 0;
			this.currentNode = null;
			this.interp = null;
			this.BackupCameraParameters();
		}


		private void UpdateCameraParameters()
		{
			var camera = GlobalView.Instance.MainCamera;
			// The table entry is only a fallback; once MoveCamera has created an interpolation,
			// its value takes priority.
			var param = this.paramTable[this.location];
			if (this.interp != null) {
				param = this.interp.CurrentValue;
			}
			camera.transform.localPosition = param.position;
			camera.transform.localRotation = param.rotation;
			camera.orthographicSize = param.size;
		}


		private void MoveCamera(int dirMask, float duration)
		{
			var camera = GlobalView.Instance.MainCamera;
			// Starts from the live camera pose rather than the previous table entry, so an
			// interrupted move continues from where the camera is.
			var prevParams = new CameraParameter(camera.transform.localPosition,
			                                     camera.transform.localRotation,
			                                     camera.orthographicSize);
			var toParams = this.paramTable[dirMask];

			this.interp = new Interpolation<CameraParameter>(prevParams, toParams,
			                                               duration, this.InterpCameraParameters);
			this.location = dirMask;
		}


		private int CalcCameraLocationByEnemyLayout()
		{
			var enemies = GameManager.Instance.ActiveEnemies.Where(enemy => !enemy.IsOnThePlayerZone);
			// Returns 0 when no active enemy is outside the player zone. Otherwise, for example,
			// reversed directions 0 and 2 give 1 | 4 = 5.
			return enemies.Aggregate(0, (loc, enemy) => loc |= 1 << (int)Priratix.DirectionHelper.Reverse(enemy.Direction));
		}


		private int GetCameraLocation(LinkedList<CameraControlNode> nodes, float threshold)
		{
			int loc = 0;
			// Walks backward from the newest node and stops at the first node earlier than the
			// threshold; an empty list gives 0.
			for (var node = nodes.Last; node != null; node = node.Previous) {
				if (node.Value.timing < threshold) {
					break;
				}
				loc |= 1 << ((int)node.Value.direction & 31);
			}
			return loc;
		}


		private void SetCameraLocation(LinkedList<CameraControlNode> nodes, float threshold, int dirMask)
		{
			for (var node = nodes.Last; node != null; node = node.Previous) {
				if (node.Value.timing < threshold) {
					break;
				}
				// ORs rather than replaces, so bits added for earlier enemies are kept.
				node.Value.location |= dirMask;
			}
		}


		private CameraParameter InterpCameraParameters(CameraParameter a, CameraParameter b, float t)
		{
			// One eased t is shared by position, rotation and size, so all three arrive together.
			t = InterpolationAlgorithms.FloatDecel(0, 1, t);
			var pos = InterpolationAlgorithms.Vector3Lerp(a.position, b.position, t);
			var rot = Quaternion.Slerp(a.rotation, b.rotation, t);
			var size = InterpolationAlgorithms.FloatLerp(a.size, b.size, t);
			return new CameraParameter(pos, rot, size);
		}


		private void OnDamaged(Unit unit, Unit attacker,
		                       AttackProperty attackProp,
		                       int damage, int prevHp, bool isCounter)
		{
			// Only killing blows count. The timer is set to 3 only when it is not already
			// positive, so further kills inside the window do not extend it.
			if (!unit.IsDead) {
				return;
			}

			if (this.cameraResetTimer <= 0f) {
				this.cameraResetTimer = 3f;
			}
		}

		private CameraParameter[] MakeParameterTable()
		{
			// Every entry shares one rotation; only position and orthographic size differ, and
			// several masks reuse the origin pose.
			var table = new [] {
				// ORIGIN
				new CameraParameter(new Vector3(43.0f, 175.0f,-160.0f),
				                    new Vector3(45.0f, 345.0f, 0.0f),
				                    95.0f),

				// UP         1
				new CameraParameter(new Vector3(24.1f, 175.0f,-151.7f),
				                    new Vector3(45.0f, 345.0f, 0.0f),
				                    71.7f),

				// UP-RIGHT   2
				new CameraParameter(new Vector3(38.5f, 175.0f,-124.8f),
				                    new Vector3(45.0f, 345.0f, 0.0f),
				                    51.2f),

				// UP-LEFT    3
				new CameraParameter(new Vector3(13.6f, 175.0f,-122.8f),
				                    new Vector3(45.0f, 345.0f, 0.0f),
				                    75.1f),

				// RIGHT      4
				new CameraParameter(new Vector3(62.4f, 175.0f,-161.9f),
				                    new Vector3(45.0f, 345.0f, 0.0f),
				                    71.7f),

				// ORIGIN     5
				new CameraParameter(new Vector3(43.0f, 175.0f,-160.0f),
				                    new Vector3(45.0f, 345.0f, 0.0f),
				                    95.0f),

				// RIGHT-UP   6
				new CameraParameter(new Vector3(52.2f, 175.0f,-122.8f),
				                    new Vector3(45.0f, 345.0f, 0.0f),
				                    75.1f),

				// ORIGIN     7
				new CameraParameter(new Vector3(43.0f, 175.0f,-160.0f),
				                    new Vector3(45.0f, 345.0f, 0.0f),
				                    95.0f),

				// RIGHT-DOWN 8
				new CameraParameter(new Vector3(47.2f, 175.0f,-190.7f),
				                    new Vector3(45.0f, 345.0f, 0.0f),
				                    51.2f),

				// DOWN-RIGHT 9
				new CameraParameter(new Vector3(30.3f, 175.0f,-181.7f),
				                    new Vector3(45.0f, 345.0f, 0.0f),
				                    75.1f),

				// ORIGIN    10
				new CameraParameter(new Vector3(43.0f, 175.0f,-160.0f),
				                    new Vector3(45.0f, 345.0f, 0.0f),
				                    95.0f),

				// ORIGIN    11
				new CameraParameter(new Vector3(43.0f, 175.0f,-160.0f),
				                    new Vector3(45.0f, 345.0f, 0.0f),
				                    95.0f),

				// DOWN-LEFT 12
				new CameraParameter(new Vector3(60.0f, 175.0f,-181.7f),
				                    new Vector3(45.0f, 345.0f, 0.0f),
				                    75.1f),

				// ORIGIN    13
				new CameraParameter(new Vector3(43.0f, 175.0f,-160.0f),
				                    new Vector3(45.0f, 345.0f, 0.0f),
				                    95.0f),

				// ORIGIN    14
				new CameraParameter(new Vector3(43.0f, 175.0f,-160.0f),
				                    new Vector3(45.0f, 345.0f, 0.0f),
				                    95.0f),

				// ALL       15
				new CameraParameter(new Vector3(0.0f, 0.0f, 0.0f),
				                    new Vector3(0.0f, 0.0f, 0.0f),
				                    0.0f),
			};
			// ALLのパラメータだけ現状使われていないので仮に設定
			var camera = GlobalView.Instance.MainCamera;
			// Overwritten with the camera's pose at the moment the table is built.
			table[15] = new CameraParameter(camera.transform.localPosition,
			                                camera.transform.localRotation,
			                                camera.orthographicSize);

			return table;
		}

		private IEnumerable<IAction> ZoomInCamera_Perspective(Vector3 targetPos, float time)
		{
			var camera = GlobalView.Instance.MainCamera;

			var prevPos = camera.transform.position;
			var from = camera.transform.rotation;
			// SlerpCameraLookAt recomputes the look rotation from the camera's current position on
			// every step, because the zoom below is moving the camera at the same time.
			var lookAt = new Interpolation<float>(0.0f, 1.0f, time, InterpolationAlgorithms.FloatDecel, t =>
			{
				this.SlerpCameraLookAt(camera, from, targetPos, t);
			});
			// The value only reaches 0.5, so the camera travels halfway from its start to the
			// target point.
			var zoom = new Interpolation<float>(0.0f, 0.5f, time, InterpolationAlgorithms.FloatDecel, t =>
			{
				camera.transform.position = InterpolationAlgorithms.Vector3Lerp(prevPos, targetPos, t);
			});
			lookAt.UpdateIsUnscaled = true;
			zoom.UpdateIsUnscaled = true;
			// Waits until both interpolations finish or the coroutine is canceled, whichever comes
			// first.
			yield return new Priratix.Or(
				new And(lookAt, zoom),
				new Until(() => CoroutineProcessor.Current.IsCanceled)
			);
			// On cancel, the interpolations are stopped so they no longer write to the camera.
			if (CoroutineProcessor.Current.IsCanceled) {
				lookAt.Cancel();
				zoom.Cancel();
			}
		}

		private IEnumerable<IAction> ZoomOutCamera_Perspective(float time)
		{
			var camera = GlobalView.Instance.MainCamera;

			var prevPos = camera.transform.position;
			var from = camera.transform.localRotation;
			var to = this.cameraRotBackup;
			var lookAt = new Interpolation<float>(0.0f, 1.0f, time, InterpolationAlgorithms.FloatDecel, t =>
			{
				camera.transform.rotation = Quaternion.Slerp(from, to, t);
			});
			var zoom = new Interpolation<float>(0.0f, 1.0f, time, InterpolationAlgorithms.FloatDecel, t =>
			{
				camera.transform.position = InterpolationAlgorithms.Vector3Lerp(prevPos, this.cameraPosBackup, t);
			});
			lookAt.UpdateIsUnscaled = true;
			zoom.UpdateIsUnscaled = true;
			yield return new Priratix.Or(
				new And(lookAt, zoom),
				new Until(() => CoroutineProcessor.Current.IsCanceled)
			);
			if (CoroutineProcessor.Current.IsCanceled) {
				lookAt.Cancel();
				zoom.Cancel();
			}
			// Runs whether or not the zoom was canceled, snapping the camera exactly onto the
			// backed-up pose.
			camera.transform.position = this.cameraPosBackup;
			camera.transform.localRotation = this.cameraRotBackup;
		}

		private IEnumerable<IAction> ZoomInCamera_Ortho(Vector3 targetPos, float time)
		{
			var camera = GlobalView.Instance.MainCamera;

			var prevSize = camera.orthographicSize;
			var from = camera.transform.rotation;

			var lookAt = new Interpolation<float>(0.0f, 1.0f, time, InterpolationAlgorithms.FloatDecel, t =>
			{
				this.SlerpCameraLookAt(camera, from, targetPos, t);
			});
			// Orthographic zoom-in only narrows the view to size 28 while turning; the position
			// stays put.
			var zoom = new Interpolation<float>(prevSize, 28.0f, time, InterpolationAlgorithms.FloatDecel, t =>
			{
				camera.orthographicSize = t;
			});
			lookAt.UpdateIsUnscaled = true;
			zoom.UpdateIsUnscaled = true;
			yield return new Priratix.Or(
				new And(lookAt, zoom),
				new Until(() => CoroutineProcessor.Current.IsCanceled)
			);
			if (CoroutineProcessor.Current.IsCanceled) {
				lookAt.Cancel();
				zoom.Cancel();
			}
		}

		private IEnumerable<IAction> ZoomOutCamera_Ortho(float time)
		{
			var camera = GlobalView.Instance.MainCamera;

			var prevPos = camera.transform.localPosition;
			var prevSize = camera.orthographicSize;
			var from = camera.transform.localRotation;
			var to = this.cameraRotBackup;
			var lookAt = new Interpolation<float>(0.0f, 1.0f, time, InterpolationAlgorithms.FloatDecel, t =>
			{
				camera.transform.rotation = Quaternion.Slerp(from, to, t);
			});
			var zoom = new Interpolation<float>(prevSize, this.cameraFovBackup, time, InterpolationAlgorithms.FloatDecel, t =>
			{
				camera.orthographicSize = t;
			});
			// Position returns over a fixed 0.4 regardless of time, so it can finish before or
			// after the rotation and size.
			var zoom2 = new Interpolation<float>(0.0f, 1.0f, 0.4f, InterpolationAlgorithms.FloatDecel, t =>
			{
				camera.transform.position = InterpolationAlgorithms.Vector3Lerp(prevPos, this.cameraPosBackup, t);
			});
			lookAt.UpdateIsUnscaled = true;
			zoom.UpdateIsUnscaled = true;
			zoom2.UpdateIsUnscaled = true;

			yield return new Priratix.Or(
				new And(lookAt, zoom, zoom2),
				new Until(() => CoroutineProcessor.Current.IsCanceled)
			);
			if (CoroutineProcessor.Current.IsCanceled) {
				lookAt.Cancel();
				zoom.Cancel();
				zoom2.Cancel();
			}
			camera.transform.position = this.cameraPosBackup;
			camera.transform.localRotation = this.cameraRotBackup;
			camera.orthographicSize = this.cameraFovBackup;
		}

		private void SlerpCameraLookAt(Camera camera, Quaternion from, Vector3 lookAt, float t)
		{
			var to = Quaternion.LookRotation(lookAt - camera.transform.position);
			camera.transform.rotation = Quaternion.Slerp(from, to, t);
		}

		private void BackupCameraParameters()
		{
			var camera = GlobalView.Instance.MainCamera;
			this.cameraPosBackup = camera.transform.localPosition;
			this.cameraRotBackup = camera.transform.localRotation;
			// Holds field of view for a perspective camera and orthographic size for an
			// orthographic one. ZoomOutCamera_Ortho restores it as a size, so the projection mode
			// must not change between backup and zoom-out.
			this.cameraFovBackup = (!camera.orthographic) ? camera.fieldOfView : camera.orthographicSize;
		}
	}
}
