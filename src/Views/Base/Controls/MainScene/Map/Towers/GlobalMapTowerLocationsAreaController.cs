/*
 * Colors a hexagonal overlay of the global map by which alliance's towers dominate each cell, and
 * builds borders between cells with different owners. Bind must run first: it creates the seeded
 * generator, subscribes to tower updates and hands GetTowerAreaColor to HexMap. On each update the
 * user's alliance and diplomatic statuses are copied, then a thread-pool job takes _lock, computes
 * an owner id for every grid cell and fills the hex and border geometry. Update later takes the
 * same lock without waiting, moves HexMap to the grid origin and flushes the geometry. The
 * volatile _resultReady and _hexMapRegenerate flags carry each result from the worker to Update.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay;
using Assets.Model.Base.Gameplay.Alliances.Data;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Map.Commands;
using Assets.ViewModel.Base;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Towers
{
	public class GlobalMapTowerLocationsAreaController : MonoBehaviour
	{
		/// <summary>
		/// Alpha given to every color that ColorHsb.ToRgb returns.
		/// </summary>
		private const float AreaOpacity = 1.0f;
		public HexagonMap HexMap;
		public BorderRender BorderRender;
		public bool AlternativeCustomRandom;

		//===Signal params
		public float CellWidthKm = 20;
		public float SignalPerLevel = 28;  // signal power per level
		public int MaxLevel = 5;
		public float LevelBonus = 0.25f;  // bonus multiplier per level. 1 for lvl 1, 1+Multiplier*(level-1) for other

		/// <summary>
		/// Three quarters of the cell width (15 km for the default 20 km). GetTowerOwner uses half
		/// of it as the vertical extent of a cell when testing whether a tower sits inside that
		/// cell.
		/// </summary>
		public float CellHeightKm
		{
			get { return (CellWidthKm / 4) * 3; }
		}

		/// <summary>
		/// Vertical step between grid rows, half the cell width (10 km for 20 km). Rows are
		/// therefore closer together than the cell height.
		/// </summary>
		public float RowHeightKm
		{
			get { return CellWidthKm / 2; }
		}
		//----Colors params
		public ColorHsb MyAllianceHsbColor = new ColorHsb { H = 120, S = 100, B = 50 };
		/// <summary>
		/// x is the lowest value, y the exclusive upper bound and z the exRange passed to
		/// Randomizer.Set.
		/// </summary>
		public Vector3 NeutralSaturateRange = new Vector3(40, 60, 10);
		public Vector3 NeutralBritnessRange = new Vector3(40, 60, 10);

		public bool EvenShift = true; // Align odd or even rows

		private readonly object _lock = new object();
		private long _myAllianceId;
		/// <summary>
		/// Owner alliance id per cell, stored column by column at mapHeight * x + y, with -1 for no
		/// owner. The list is only grown and never shrunk.
		/// </summary>
		private BetterList<long> _ownerList = new BetterList<long>();

		/// <summary>
		/// Scratch space for one GetTowerOwner call, holding the summed signal per alliance. It is
		/// cleared at the start of every call.
		/// </summary>
		private readonly Dictionary<long, double> _allianceSignals = new Dictionary<long, double>();
		/// <summary>
		/// Per-job color cache keyed by the alliance id cast to int. GenerateMap clears it before
		/// each run.
		/// </summary>
		private readonly Dictionary<int, Color> _colorLookUptable = new Dictionary<int, Color>();

		private List<DiplomaticStatus> _currentDiplomaticStatuses;
		protected Randomizer _randomizer;

		/// <summary>
		/// Two slots for each geometry kind. SetGeometryRef moves an object out of a slot, and the
		/// caller must put it back into the slot that the `first` flag names.
		/// </summary>
		private Geometry _hexMapGeometry0 = new Geometry();
		private Geometry _hexMapGeometry1 = new Geometry();
		private Geometry _bordersGeometry0 = new Geometry();
		private Geometry _bordersGeometry1 = new Geometry();

		/// <summary>
		/// Grid size that the hex geometry was last fully built for. Any grid no larger than this
		/// reuses that geometry and only has its colors updated.
		/// </summary>
		private volatile int _lastWith;
		private volatile int _lastHeight;
		/// <summary>
		/// Set by the worker once all geometry is filled, and cleared by Update after it flushes.
		/// </summary>
		private volatile bool _resultReady;
		private volatile bool _hexMapRegenerate;

		/// <summary>
		/// Grid origin, in cells, of the last result. Update reads it to position HexMap.
		/// </summary>
		private volatile int _hexMapPosX;
		private volatile int _hexMapPosY;

		#region Color
		public class RandomCustom
		{
			private uint _next;
			protected int _max;

			public RandomCustom(int seed = 1, int max = 0x8000)
			{
				_next = (uint)seed;
				_max = max;
			}

			public virtual void Set(int seed = 1, int max = 0x8000)
			{
				_next = (uint)seed;
				_max = max;
			}

			public int MaxGet()
			{
				return _max;
			}

			public void MaxSet(int value)
			{
				_max = value;
			}

			public virtual int SeedGet()
			{
				return (int)_next;
			}

			public virtual void SeedSet(int value)
			{
				_next = (uint)value;
			}

			/// <summary>
			/// Linear congruential step computed in double. Casting through long to uint keeps the
			/// low 32 bits as the new state. The result uses the state from bit 16 upward, modulo
			/// _max, so it falls in [0, _max).
			/// </summary>
			public virtual int Next()
			{
				long numb = (long)(_next * 1103515245.0 + 12345.0);
				_next = (uint)numb;
				return (int)(_next / 65536 % _max);
			}
		}

		/// <summary>
		/// Keeps its own int state in place of the base uint state. The int arithmetic in Next
		/// wraps on overflow unless checking is enabled, so the state and the result can become
		/// negative. Randomizer.Next then rejects such values as out of range.
		/// </summary>
		public class AlternativeRandomCustom : RandomCustom
		{
			private int _next;

			public AlternativeRandomCustom(int seed = 1, int max = 0x8000)
				: base(1, 0x8000)
			{
				_next = seed;
				_max = max;
			}

			public override void Set(int seed = 1, int max = 0x8000)
			{
				_next = seed;
				_max = max;
			}

			public override int SeedGet()
			{
				return _next;
			}

			public override void SeedSet(int value)
			{
				_next = value;
			}

			public override int Next()
			{
				_next = _next * 1103515245 + 12345;
				return (_next / 65536) % _max;
			}
		}

		/// <summary>
		/// Turns raw generator output into a value in [min, max) by rejection sampling. The raw
		/// range is widened by exRange so that the accepted window lies in the middle of it.
		/// </summary>
		public class Randomizer
		{
			readonly RandomCustom _random;
			int _minParam;
			int _min;
			int _max;
			int _minEx;
			int _maxEx;

			public Randomizer(RandomCustom random)
			{
				_random = random;
			}

			public Randomizer(int seed, int min, int max, float exRange)
			{
				CalculateMinMax(min, max, exRange);
				_random = new RandomCustom(seed, _maxEx + _minEx);
			}

			public void Set(int seed, int min, int max, float exRange)
			{
				CalculateMinMax(min, max, exRange);
				_random.Set(seed, _maxEx + _minEx);
			}

			/// <summary>
			/// Example with min 20, max 320 and exRange 360: _minParam = 0, _min = 20, _max = 320,
			/// _minEx = |20 - 360| = 340 and _maxEx = 680. The generator range is 680 + 340 = 1020.
			/// A negative min, such as -10, sets _minParam = 10 and _min = 0, shifting the range up
			/// by 10; Next subtracts the shift again.
			/// </summary>
			private void CalculateMinMax(int min, int max, float exRange)
			{
				_minParam = Math.Abs(min < 0 ? min : 0);
				_min = (min >= 0) ? min : 0;
				_max = max + _minParam;
				_minEx = (int)Math.Abs(_min - exRange);
				_maxEx = (int)(_max + exRange);
			}

			/// <summary>
			/// Using the 20/320/360 example, the loop accepts candidates in [360, 660) and returns
			/// candidate - 340, which is a value in [20, 320).
			/// </summary>
			public int Next()
			{
				var attempts = 0;
				int candidate;
				do
				{
					// After 100 rejected draws the seed is shifted left by one. This moves the
					// generator off a sequence that keeps missing the window.
					if (attempts == 100)
					{
						_random.SeedSet(_random.SeedGet() << 1);
						attempts = 0;
					}
					candidate = _random.Next();
					attempts++;
				} while ((candidate < (_min + _minEx)) || (candidate >= (_max + _minEx)));
				return (candidate - _minEx) - _minParam;
			}
		}

		public struct ColorHsb
		{
			public int H;
			public int S;
			public int B;

			public ColorHsb(int h, int s, int b)
			{
				H = h;
				S = s;
				B = b;
			}

			/// <summary>
			/// Standard HSB-to-RGB conversion, with S and B given in percent. Example: H 120, S
			/// 100, B 50 gives h/60 = 2, so i = 2 and f = 0. That yields v = 0.5, p = 0 and t = 0,
			/// and case 2 returns (0, 0.5, 0), a half-bright green.
			/// </summary>
			public static Color ToRgb(ColorHsb hsb)
			{
				float h = hsb.H;
				float s = hsb.S / 100f;
				float brightness = hsb.B / 100f;

				// Index of the 60° sector, from 0 to 5. The % 6 maps a hue of 360 back to sector
				// 0.
				var i = System.Convert.ToInt32(Mathf.Floor(h / 60)) % 6;
				float f = h / 60 - Mathf.Floor(h / 60);

				var v = brightness;
				var p = brightness * (1 - s);
				var q = brightness * (1 - (f * s));
				var t = brightness * (1 - ((1 - f) * s));

				switch (i)
				{
					case 0: return new Color(v, t, p, AreaOpacity);
					case 1: return new Color(q, v, p, AreaOpacity);
					case 2: return new Color(p, v, t, AreaOpacity);
					case 3: return new Color(p, q, v, AreaOpacity);
					case 4: return new Color(t, p, v, AreaOpacity);
					default: return new Color(v, p, q, AreaOpacity);
				}
			}
		}
		#endregion

		public void Bind(GlobalMapContext mapContext)
		{
			// Both generator variants start with seed 0. Every color request then reseeds the
			// generator through Randomizer.Set, so colors depend only on the alliance id.
			_randomizer = AlternativeCustomRandom
							? new Randomizer(new AlternativeRandomCustom(0, 0x8000))
							: new Randomizer(new RandomCustom(0, 0x8000));
			mapContext.TowersLocationUpdated += TowersLocationUpdated;

			// The template's Y size is negated when InvertMapAxisY is set, so the rows are laid
			// out in the opposite direction.
			HexMap.Template.Size = new Vector2(CellWidthKm * 5.75f,
				SingletonBehavior<GlobalMapUtils>.Instance.InvertMapAxisY
					? -CellWidthKm * 3.33f
					: CellWidthKm * 3.33f);
			HexMap.SetColorConvertFunc(GetTowerAreaColor);
		}

		/// <summary>
		/// Removes the subscription and the color callbacks, including the one on BorderRender.
		/// </summary>
		public void Unbind(GlobalMapContext mapContext)
		{
			mapContext.TowersLocationUpdated -= TowersLocationUpdated;
			HexMap.SetColorConvertFunc(null);
			BorderRender.SetColorConvertFunc(null);
		}

		private void TowersLocationUpdated(GetTowersMapCmd cmd)
		{
			if (!AppViewModel.MainScene.IsInitialized)
			{
				return;
			}
			// The alliance id and statuses are copied here, before the job is queued, so the
			// worker reads fixed values. When the user has no alliance (-1), the previous statuses
			// are left in place.
			_myAllianceId = AppViewModel.MainScene.Context.UserAllianceId.Value;
			if (_myAllianceId != -1)
			{
				using (var myUserContext = AppModel.ReadUserOrUseCurrent())
				{
					_currentDiplomaticStatuses = myUserContext.Alliance.Diplomacy.DiplomaticStatuses;
				}
			}
			// It is executed in a worker thread
			ThreadPool.QueueUserWorkItem(GenerateMap, cmd);
		}

		// It is executed in a worker thread
		private void GenerateMap(object state)
		{
			var cmd = state as GetTowersMapCmd;
			if (cmd == null)
			{
				return;
			}

			var rect = cmd.Rect;
			var locationList = cmd.Dto.LocationNotes;

			lock (_lock)
			{
				// Clearing the cache makes colors pick up the alliance id and statuses copied for
				// this job.
				_colorLookUptable.Clear();
				int mapWidth;
				int mapHeight;
				int posX;
				int posY;

				CalculateTowerMap(locationList, rect, out mapWidth, out mapHeight, out posX, out posY);
				GenerateMap(posX, posY, mapWidth, mapHeight);
			}
		}

		public void CalculateTowerMap(List<Assets.Model.Base.Gameplay.Locations.Notes.LocationNote> locationList, MapRect rect,
			out int mapWidth, out int mapHeight, out int posX, out int posY)
		{
			var width = rect.X2 - rect.X1;
			var height = rect.Y2 - rect.Y1;
			// Example with CellWidthKm 20 and a rect from (100, 50) to (300, 150): posX = 5, posY
			// = 5, mapWidth = 10 and mapHeight = 10.
			posX = (int)(rect.X1 / CellWidthKm);
			posY = (int)(rect.Y1 / RowHeightKm);
			mapWidth = (int)(width / CellWidthKm);
			mapHeight = (int)(height / RowHeightKm);

			// Fixes the parity of posY: odd when EvenShift is set, even otherwise. With this,
			// local row 0 is always one of the rows that GetTowerOwner shifts by half a cell.
			if ((EvenShift && (posY % 2 == 0)) || (!EvenShift && (posY % 2 != 0)))
			{
				posY++;
			}

			if (_ownerList.size < mapWidth * mapHeight)
			{
				_ownerList.ResizeTrimmed(mapWidth * mapHeight);
			}

			// Squared so it can be compared with the squared distance in GetTowerOwner without a
			// square root. The defaults give 5 * 28 = 140, squared 19600.
			var maxSignalRadius = MaxLevel * SignalPerLevel;
			maxSignalRadius *= maxSignalRadius;

			for (var x = 0; x < mapWidth; x++)
			{
				for (var y = 0; y < mapHeight; y++)
				{
					_ownerList[mapHeight * x + y] = GetTowerOwner(x + posX, y + posY, locationList, maxSignalRadius);
				}
			}
		}
		/// <summary>
		/// Returns the alliance whose towers give the cell centre the strongest summed signal, or
		/// -1 if none reaches it. Towers without TowerInfo or without an occupant are ignored. The
		/// first tower found inside the cell rectangle decides the owner at once, regardless of
		/// signal.
		/// </summary>
		private long GetTowerOwner(
			int x, int y,
			IEnumerable<Assets.Model.Base.Gameplay.Locations.Notes.LocationNote> towers,
			float maxSignalRadius)
		{
			var xPos = x * CellWidthKm;
			var yPos = y * RowHeightKm;
			// Shifted rows are moved right by half a cell, which gives the staggered hexagon
			// layout.
			if ((EvenShift && (y % 2 != 0)) || (!EvenShift && (y % 2 == 0)))
			{
				xPos += CellWidthKm / 2f;
			}

			double maxSignal = 0;
			long ownerAllianceIdMax = -1;
			_allianceSignals.Clear();

			foreach (var tower in towers)
			{
				if (tower.TowerInfo == null)
					continue;

				var ownerAllianceId = tower.OccupantAllianceId;
				var level = tower.TowerInfo.Level;

				if (!ownerAllianceId.HasValue)
					continue;

				var allianceId = ownerAllianceId.Value;

				var xt = tower.MapPos.X;
				var yt = tower.MapPos.Y;

				if (Math.Abs(xt - xPos) < (CellWidthKm / 2f) && (Math.Abs(yt - yPos) < (CellHeightKm / 2f)))
				{
					//Set pure alliance color if cell is inside tower territory
					return ownerAllianceId.Value;
				}

				//Simple r^2 signal calculation
				var xd = xPos - xt;
				var yd = yPos - yt;
				// Vertical offsets count 1.5 times in the squared distance. For example, dx 0 and
				// dy 20 gives 600, not 400.
				var radius = (double)(xd) * (xd) + (double)(yd) * (yd) * 1.5;
				if (radius > maxSignalRadius)
				{
					continue;
				}
				var distance = Math.Sqrt(radius);
				double signal = (level * SignalPerLevel);
				// Distances of 1 or less leave the signal undivided, so a nearby tower is never
				// amplified.
				if (distance > 1)
				{
					signal /= distance;
				}

				var tempSignal = signal;
				if (tempSignal < 1)
				{
					continue;
				}

				// Example: a level-3 tower 40 km away along x gives signal 3 * 28 / 40 = 2.1. The
				// bonus 1 + 2 * 0.25 = 1.5 raises it to 3.15.
				tempSignal *= (1 + (level - 1) * LevelBonus);
				if (!_allianceSignals.ContainsKey(allianceId))
				{
					_allianceSignals[allianceId] = tempSignal;
				}
				else
				{
					tempSignal = (_allianceSignals[allianceId] += tempSignal);
				}
				// maxSignal is the largest running total seen so far, and totals only grow. The
				// final owner is therefore the alliance with the highest total; on a tie, the
				// alliance that reached it last wins.
				if (tempSignal < maxSignal)
				{
					continue;
				}

				ownerAllianceIdMax = allianceId;
				maxSignal = tempSignal;
			}

			return ownerAllianceIdMax;


		}

		/// <summary>
		/// Takes geometry0 if present, otherwise geometry1, and nulls that slot. `first` records
		/// which slot was used so the caller can restore it. Returns null when both slots are
		/// empty.
		/// </summary>
		private static Geometry SetGeometryRef(ref Geometry geometry0, ref Geometry geometry1, ref bool first)
		{
			if (geometry0 != null)
			{
				var result = geometry0;
				geometry0 = null;
				first = true;
				return result;
			}
			if (geometry1 != null)
			{
				var result = geometry1;
				geometry1 = null;
				first = false;
				return result;
			}
			return null;
		}

		/// <summary>
		/// Runs on the worker while _lock is held. The hex geometry is either recolored or fully
		/// rebuilt; the border geometry is always rebuilt. The grid origin is stored, and
		/// _resultReady is set last so that Update only sees complete results.
		/// </summary>
		private void GenerateMap(int mapPosX, int mapPosY, int mapWidth, int mapHeight)
		{
			var first = false;
			
			var geometry = SetGeometryRef(ref _hexMapGeometry0, ref _hexMapGeometry1, ref first);
			if (geometry != null)
			{
				// A grid no larger than the one last built reuses the existing vertices and only
				// has its colors rewritten.
				if (mapWidth <= _lastWith && mapHeight <= _lastHeight)
				{
					HexMap.UpdateGeometryColors(geometry, _ownerList, mapWidth, mapHeight);
					// A full rebuild that Update has not yet flushed (_resultReady still set)
					// stays marked as a rebuild. Otherwise only colors are flushed.
					_hexMapRegenerate = _resultReady && _hexMapRegenerate;
				}
				else
				{
					HexMap.CalculateGeometry(geometry, _ownerList, mapWidth, mapHeight);
					_lastWith = mapWidth;
					_lastHeight = mapHeight;
					_hexMapRegenerate = true;
				}

				if (first)
				{
					_hexMapGeometry0 = geometry;
				}
				else
				{
					_hexMapGeometry1 = geometry;
				}
			}
			
			var bFirst = false;
			var bordersGeometry = SetGeometryRef(ref _bordersGeometry0, ref _bordersGeometry1, ref bFirst);
			if (bordersGeometry != null)
			{
				BorderRender.CalculateGeometry(bordersGeometry, _ownerList, mapWidth, mapHeight);
				if (bFirst)
				{
					_bordersGeometry0 = bordersGeometry;
				}
				else
				{
					_bordersGeometry1 = bordersGeometry;
				}
			}

			_hexMapPosX = mapPosX;
			_hexMapPosY = mapPosY;

			_resultReady = true;
		}

		/// <summary>
		/// Runs each frame and takes any finished result from the worker.
		/// </summary>
		protected void Update()
		{
			if (!_resultReady)
				return;
			// TryEnter lets the frame skip the hand-off, instead of blocking, while the worker
			// holds the lock. The next frame tries again.
			if (!Monitor.TryEnter(_lock))
				return;
			try
			{

			var transform = HexMap.transform;
			// The local grid is placed at its origin cell, multiplied by the template's hexagon
			// width and height.
			transform.localPosition = new Vector3(
				_hexMapPosX * HexMap.Template.Width,
				_hexMapPosY * HexMap.Template.Height,
				transform.localPosition.z);

			var first = false;
			var hexGeometry = SetGeometryRef(ref _hexMapGeometry0, ref _hexMapGeometry1, ref first);
			if (hexGeometry != null)
			{
				// The full mesh is uploaded only after a rebuild; otherwise only the rewritten
				// colors are sent.
				if (!_hexMapRegenerate)
				{
					HexMap.FlushUpdatedColors(hexGeometry);
				}
				else
				{
					HexMap.FlushGeometry(hexGeometry);
				}

				if (first)
				{
					_hexMapGeometry0 = hexGeometry;
				}
				else
				{
					_hexMapGeometry1 = hexGeometry;
				}
			}

			var bFirst = false;
			var bordersGeometry = SetGeometryRef(ref _bordersGeometry0, ref _bordersGeometry1, ref bFirst);
			if (bordersGeometry != null)
			{
				BorderRender.Flush(bordersGeometry);

				if (bFirst)
				{
					_bordersGeometry0 = bordersGeometry;
				}
				else
				{
					_bordersGeometry1 = bordersGeometry;
				}
			}

			_resultReady = false;
			}
			finally
			{
				Monitor.Exit(_lock);
			}
		}

		/// <summary>
		/// Maps an owner id to its area color. -1 gives a fully transparent color. The user's own
		/// alliance always gets MyAllianceHsbColor. Ally and enemy colors are taken from the first
		/// matching diplomatic status; every other case gets a neutral color. The color derived for
		/// a given id is always the same, because the generator is reseeded from the id.
		/// </summary>
		private Color GetTowerAreaColor(long occupantAllianceIdLong)
		{
			if (occupantAllianceIdLong == -1)
			{
				return new Color(0, 0, 0, 0);
			}

			var myAllianceId = _myAllianceId;
			var occupantAllianceId = (int)occupantAllianceIdLong;
			var diplomaticStatuses = _currentDiplomaticStatuses;

			Color color;
			if (_colorLookUptable.TryGetValue(occupantAllianceId, out color))
			{
				return color;
			}

			//Mine alliance
			if (occupantAllianceId == myAllianceId)
			{
				color = ColorHsb.ToRgb(MyAllianceHsbColor);
				return color;
			}

			// If i am not join any alliace
			if (myAllianceId == -1)
			{
				color = ColorHsb.ToRgb(GetNeutralRandomHue(occupantAllianceId));
				_colorLookUptable[occupantAllianceId] = color;
				return color;
			}

			//We need to know our diplomatic status to define other alliances colors
			if (diplomaticStatuses == null)
			{
				return ColorHsb.ToRgb(GetNeutralRandomHue(occupantAllianceId));
			}

			var readValues = diplomaticStatuses;
			foreach (var diplomaticStatus in readValues)
			{
				// Only the first entry whose AllianceId equals the occupant alliance is used; a
				// status other than Ally or Enemy stops the search.
				if (diplomaticStatus.AllianceId != occupantAllianceId)
				{
					continue;
				}
				if (diplomaticStatus.TypeId == DiplomaticStatusTypeId.Ally)
				{
					color = ColorHsb.ToRgb(GetAllyRandomHue(occupantAllianceId));
					_colorLookUptable[occupantAllianceId] = color;
					return color;
				}
				if (diplomaticStatus.TypeId == DiplomaticStatusTypeId.Enemy)
				{
					color = ColorHsb.ToRgb(GetEnemyRandomHue(occupantAllianceId));
					_colorLookUptable[occupantAllianceId] = color;
					return color;
				}
				break;
			}
			color = ColorHsb.ToRgb(GetNeutralRandomHue(occupantAllianceId));
			_colorLookUptable[occupantAllianceId] = color;
			return color;
		}

		/// <summary>
		/// Hue is drawn from [20, 320) with 95–135 and 215–255 excluded. 95–135 is the range used
		/// for allies. Saturation is drawn from the neutral saturation range seeded with the
		/// alliance id, and brightness from the neutral brightness range seeded with the id plus
		/// one.
		/// </summary>
		protected ColorHsb GetNeutralRandomHue(int allianceId)
		{
			_randomizer.Set(allianceId, 20, 320, 360);
			int hue;
			// skip 95...135 (alliances)
			// skip 215...255
			do
			{
				do
				{
					hue = _randomizer.Next();
				} while (hue >= 95 && hue <= 135);
			} while (hue >= 215 && hue <= 255);

			// With the default range (40, 60, 10), Randomizer.Set gives a generator range of 100.
			// Candidates in [70, 90) are accepted and returned as values from 40 to 59.
			_randomizer.Set(allianceId, (int)NeutralSaturateRange.x, (int)NeutralSaturateRange.y, (int)NeutralSaturateRange.z);
			var s = _randomizer.Next();

			_randomizer.Set(allianceId + 1, (int)NeutralBritnessRange.x, (int)NeutralBritnessRange.y, (int)NeutralBritnessRange.z);
			var b = _randomizer.Next();

			return new ColorHsb(hue, s, b);
		}

		private ColorHsb GetEnemyRandomHue(int allianceId)
		{
			// Enemy hues fall in [320, 360), with fixed saturation 75 and brightness 65.
			_randomizer.Set(allianceId, 320, 360, 360);
			return new ColorHsb { H = _randomizer.Next(), S = 75, B = 65 };
		}

		private ColorHsb GetAllyRandomHue(int allianceId)
		{
			// Ally hues fall in [95, 135), the same band that neutral hues skip.
			_randomizer.Set(allianceId, 95, 135, 360);
			return new ColorHsb { H = _randomizer.Next(), S = 80, B = 80 };
		}
	}
}
