/*
 * Colours a hex grid over the global map by which alliance's towers dominate each cell, and draws
 * the cell fill and the borders. Bind subscribes to tower updates. Each update copies the user's
 * alliance and diplomacy on the calling thread, then a thread-pool worker holding _lock works out
 * an owner id for each cell in _ownerList and builds mesh data into one of two buffers per mesh.
 * Update, on the main thread, takes the same lock without waiting, flushes the finished buffers to
 * HexMap and BorderRender and moves the grid. GetTowerAreaColor turns owner ids into colours,
 * picking each alliance's hue from a generator seeded with its id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Assets.ViewModel.Base;
using Assets.Views.Base.Common.Misc;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.Model.Base;
using Assets.Model.Base.Gameplay.Locations.Notes;
using Assets.Model.Base.Gameplay.Map;
using Assets.Model.Base.Gameplay.Map.Commands;
using UnityEngine;
using Assets.Model.Base.Gameplay.Alliances.Data;
using HexagonMap = Assets.Views.Base.Controls.MainScene.Map.Towers.HexagonMap;


namespace Assets.Views.NGUI.Controls.MainScene.Map.Towers
{
    public class GlobalMapTowerLocationsAreaController : MonoBehaviour
    {
        public float CellWidthKm = 20;          //km
        /// <summary>
        /// With the default 20 km width this is 15 km. It is the vertical half-extent used to
        /// decide whether a tower stands inside a cell, while rows are spaced by RowHeightKm (10
        /// km).
        /// </summary>
        public float CellHeightKm
        {
            get
            {
                return CellWidthKm / 4.0f * 3.0f;
            }
        }
        /// <summary>
        /// A tower's base signal is level * SignalPerLevel, and its reach is at most MaxLevel *
        /// SignalPerLevel (140 km by default) in the weighted distance used by GetTowerOwner.
        /// </summary>
        public float SignalPerLevel = 28;
        public int MaxLevel = 5;
         
        #region Bind
        
        public HexagonMap HexMap;
        public Base.Controls.MainScene.Map.Towers.BorderRender BorderRender;
       

        /// <summary>
        /// Chooses the hue generator by AlternativeCustomRandom, which decides the colour each
        /// alliance gets. The template height is negated when the map's Y axis is inverted.
        /// </summary>
        public void Bind(GlobalMapContext mapContext)
        {
            _randomizer = !AlternativeCustomRandom ? new Randomizer(new RandomCustom(0, 32768)) : new Randomizer(new AlternativeRandomCustom(0, 32768));
            mapContext.TowersLocationUpdated += TowersLocationUpdated;
            HexMap.Template.Size = new Vector2(CellWidthKm * 5.75f, !GlobalMapUtils.Instance.InvertMapAxisY ? CellWidthKm * 3.33f : -CellWidthKm * 3.33f);
            HexMap.SetColorConvertFunc(GetTowerAreaColor);
        }

        /// <summary>
        /// Clears the colour functions of both renderers and stops listening for updates; a work
        /// item already queued still runs.
        /// </summary>
        public void Unbind(GlobalMapContext mapContext)
        {
            mapContext.TowersLocationUpdated -= TowersLocationUpdated;
            HexMap.SetColorConvertFunc(null);
            BorderRender.SetColorConvertFunc(null);
        }
        #endregion

        #region GenerateHexMap
        /// <summary>
        /// Alliance id and diplomatic statuses are copied into fields here, so the worker and the
        /// colour function read these copies and not the model. With no user alliance (-1) the
        /// statuses keep their old value, which GetTowerAreaColor does not read in that case.
        /// </summary>
        private void TowersLocationUpdated(GetTowersMapCmd cmd)
        {
            if (!AppViewModel.MainScene.IsInitialized) return;

            _myAllianceId = AppViewModel.MainScene.Context.UserAllianceId.Value;
            if (_myAllianceId != -1)
            {
                using (var m = AppModel.ReadUserOrUseCurrent())
                {
                    _currentDiplomaticStatuses = m.Alliance.Diplomacy.DiplomaticStatuses;
                }
            }
            // The per-cell work leaves this thread; Update picks up the result.
            ThreadPool.QueueUserWorkItem(GenerateMap, cmd);
        }


        /// <summary>
        /// The whole computation runs under _lock, so Update never flushes half-written buffers and
        /// two queued updates cannot interleave on the shared lists and dictionaries.
        /// </summary>
        private void GenerateMap(object state)
        {
            var cmd = state as GetTowersMapCmd;
            if (cmd == null) return;
            MapRect rect = cmd.Rect;
            var locationList = cmd.Dto.LocationNotes;
            lock (_lock)
            {
                _colorLookUptable.Clear();
                int mapHeight;
                int mapWidth;
                int posX;
                int posY;
                CalculateTowerMap(locationList, rect, out mapWidth, out mapHeight, out posX, out posY);
                GenerateMap(posX, posY, mapWidth, mapHeight);
            }
        }

        /// <summary>
        /// Turns the requested rectangle in km into a window of cells and fills _ownerList column
        /// by column at index mapHeight * x + y. Example: X1 100, X2 500, Y1 35, Y2 235 with 20 km
        /// cells gives posX 5, posY 3 (10 km rows), mapWidth 20 and mapHeight 20. Partial cells are
        /// truncated.
        /// </summary>
        public void CalculateTowerMap(List<LocationNote> locationList, MapRect rect, out int mapWidth, out int mapHeight, out int posX, out int posY)
        {
            int width = rect.X2 - rect.X1;
            int height = rect.Y2 - rect.Y1;

            posX = (int)(rect.X1 / CellWidthKm);
            posY = (int)(rect.Y1 / RowHeightKm);
            mapWidth = (int)(width / CellWidthKm);
            mapHeight = (int)(height / RowHeightKm);

            // Moves the start row onto the parity that GetTowerOwner shifts by half a cell. With
            // EvenShift an even start row becomes odd, so the first row is always a shifted one.
            if ((EvenShift && posY % 2 == 0) || (!EvenShift && posY % 2 != 0)) ++posY;

            // The list only grows. Entries past mapWidth * mapHeight are left over from larger
            // maps, and the renderers are given the current size.
            if (_ownerList.size < mapWidth * mapHeight) _ownerList.ResizeTrimmed(mapWidth * mapHeight);

            // Compared against a squared distance, so the radius is squared: (5 * 28)^2 = 19600 by
            // default.
            float maxSignalRadius = (MaxLevel * SignalPerLevel);
            maxSignalRadius *= maxSignalRadius;

            for (int x = 0; x < mapWidth; ++x)
                for (int y = 0; y < mapHeight; ++y)
                    _ownerList[mapHeight * x + y] = GetTowerOwner(x + posX, y + posY, locationList, maxSignalRadius);
        }

        /// <summary>
        /// Returns the alliance id that owns one cell, or -1 when no tower reaches it. The first
        /// tower in list order that sits inside the cell's box wins outright. Otherwise each
        /// alliance's signals are summed over its towers, and the alliance whose running total last
        /// reaches or passes the best so far wins, so ties go to the later one.
        /// </summary>
        private long GetTowerOwner(int x, int y, IEnumerable<LocationNote> towers, float maxSignalRadius)
        {
            float posX = x * CellWidthKm;
            float posY = y * RowHeightKm;

            // Shifted rows move their cell centres right by half a cell, giving the staggered hex
            // layout.
            if ((EvenShift && y % 2 != 0) || (!EvenShift && y % 2 == 0)) posX += CellWidthKm / 2.0f;

            const double eps = 1;
            double maxSignal = 0;
            long occupantAllianceId = -1;
            // Reused for every cell, so it must start empty here; it is only touched under _lock.
            _allianceSignals.Clear();

            foreach (var tower in towers)
            {
                if (tower.TowerInfo == null) continue;

                var allianceId = tower.OccupantAllianceId;
                int level = tower.TowerInfo.Level;
                // Towers with no occupant give no signal.
                if (!allianceId.HasValue) continue;
                var longId = allianceId.Value;

                int towerPosX = tower.MapPos.X;
                int towerPosY = tower.MapPos.Y;

                // A tower within half a cell width and half of CellHeightKm of the centre captures
                // the cell, whatever the signals.
                if (Math.Abs(towerPosX - posX) < CellWidthKm / 2.0f &&
                    Math.Abs(towerPosY - posY) < CellHeightKm / 2.0f)
                    return allianceId.Value;

                float x1 = posX - towerPosX;
                float y1 = posY - towerPosY;

                // Squared distance with the vertical part weighted by 1.5, so the signal fades
                // faster along Y. Example: offsets 30 and 20 give 900 + 600 = 1500.
                double distance = (double)x1 * x1 + (double)y1 * y1 * 1.5;

                if (distance > maxSignalRadius) continue;

                double dist = Math.Sqrt(distance); // (x - x0) ^ 2 + (y - y0) ^ 2
                // Example: a level 2 tower 40 km away gives 56 / 40 = 1.4, then 1.4 * 1.25 = 1.75
                // after the level bonus.
                double signal = level * SignalPerLevel;

                // At 1 km or less the division is skipped, so before the bonus a signal never
                // exceeds level * SignalPerLevel.
                if (dist > eps)
                    signal /= dist;

                // Signals under 1 are dropped before the bonus. For example, a level 1 tower 60 km
                // away gives 28 / 60 ≈ 0.47 and does not count.
                if (signal < eps)
                    continue;

                // эффект увеличения дальности сигнала по мере прокачки.
                signal *= 1 + (level - 1) * LevelBonus;

                if (!_allianceSignals.ContainsKey(longId))
                {
                    _allianceSignals[longId] = signal;
                }
                else
                {
                    // Adds to the alliance's running total, and that total is what the comparison
                    // below uses.
                    signal = _allianceSignals[longId] += signal;
                }

                if (signal < maxSignal) continue;

                occupantAllianceId = longId;
                maxSignal = signal;
            }
            return occupantAllianceId;
        }


        /// <summary>
        /// Takes a buffer out of one of two slots atomically, trying slot 0 first, and reports in
        /// first which slot it came from so the caller can put it back there. Returns null when
        /// both slots are empty, and callers then skip that mesh.
        /// </summary>
        private static T SetGeometryRef<T>(ref T geometry0, ref T geometry1, ref bool first) where T : class
        {
            var geometry = Interlocked.Exchange(ref geometry0, null);
            if (geometry != null)
            {
                first = true;
                return geometry;
            }
            geometry = Interlocked.Exchange(ref geometry1, null);
            if (geometry != null)
            {
                first = false;
                return geometry;
            }
            return null;
        }

        /// <summary>
        /// Builds mesh data from _ownerList. The hex geometry is rebuilt in full only when the map
        /// grows beyond the last rebuilt size; otherwise only its colours are rewritten. Borders
        /// are recalculated on every call.
        /// </summary>
        private void GenerateMap(int mapPosX, int mapPosY, int mapWidth, int mapHeight)
        {
            var first = false;

            var geometry = SetGeometryRef(ref _hexMapGeometry0, ref _hexMapGeometry1, ref first);
            if (geometry != null)
            {
                if (mapWidth <= _lastWith && mapHeight <= _lastHeight)
                {
                    // Обновляем только цвета при условии что текущая геометрия достаточно большая.
                    HexMap.UpdateGeometryColors(geometry, _ownerList, mapWidth, mapHeight);
                    // While an earlier full rebuild is still unflushed, _hexMapRegenerate stays
                    // set, so Update uploads the whole geometry and not just the colours.
                    if (!_resultReady) _hexMapRegenerate = false;
                }
                else
                {
                    HexMap.CalculateGeometry(geometry, _ownerList, mapWidth, mapHeight);
                    _lastWith = mapWidth; _lastHeight = mapHeight;
                    _hexMapRegenerate = true;
                }

                // Returns the buffer to the slot it came from.
                if (first) _hexMapGeometry0 = geometry; else _hexMapGeometry1 = geometry;
            }

            var bordersFirst = false;
            var bordersGeometry = SetGeometryRef(ref _bordersGeometry0, ref _bordersGeometry1, ref bordersFirst);
            if (bordersGeometry != null)
            {
                BorderRender.CalculateGeometry(bordersGeometry, _ownerList, mapWidth, mapHeight);

                if (bordersFirst) _bordersGeometry0 = bordersGeometry; else _bordersGeometry1 = bordersGeometry;
            }

            // _resultReady is set last, after both meshes are filled.
            _hexMapPosX = mapPosX;
            _hexMapPosY = mapPosY;
            _resultReady = true;
        }

        /// <summary>
        /// Main-thread half of the handoff. It returns at once when nothing is ready; otherwise it
        /// uploads what the worker produced and moves the grid to the window's first cell.
        /// </summary>
        protected void Update()
        {
            if (!_resultReady) return;
            // Skips the frame while a worker holds the buffers; the result is taken next frame.
            if (!Monitor.TryEnter(_lock)) return;
            try
            {

            var hexMapTransform = HexMap.transform;
            // Start cell in cells times the template's cell width and height; z is kept.
            hexMapTransform.localPosition = new Vector3(_hexMapPosX * HexMap.Template.Width, _hexMapPosY * HexMap.Template.Height, hexMapTransform.localPosition.z);

            var first = false;
            var geometry = SetGeometryRef(ref _hexMapGeometry0, ref _hexMapGeometry1, ref first);
            if (geometry != null)
            {
                // Uploads only colours when the layout has not changed since the last full
                // rebuild.
                if (!_hexMapRegenerate) HexMap.FlushUpdatedColors(geometry);
                else HexMap.FlushGeometry(geometry);

                if (first) _hexMapGeometry0 = geometry; else _hexMapGeometry1 = geometry;
            }

            var bordersFirst = false;
            var bordersGeometry = SetGeometryRef(ref _bordersGeometry0, ref _bordersGeometry1, ref bordersFirst);
            if (bordersGeometry != null)
            {
                BorderRender.Flush(bordersGeometry);

                if (bordersFirst) _bordersGeometry0 = bordersGeometry; else _bordersGeometry1 = bordersGeometry;
            }

            _resultReady = false;
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }
        #endregion

        #region Color
        /// <summary>
        /// Maps a cell's owner id to a fill colour. -1 is transparent and the user's own alliance
        /// uses MyAllianceHsbColor. With no user alliance, every other alliance is neutral.
        /// Otherwise the first diplomatic status that matches the id picks an ally or enemy hue,
        /// and any other status, or no match, gives a neutral hue. Ids are cast to int for the
        /// cache and for matching.
        /// </summary>
        private Color GetTowerAreaColor(long occupantAllianceIdLong)
        {
            if (occupantAllianceIdLong == -1)
                return new Color(0, 0, 0, 0);

            Color result;
            var allianceId = _myAllianceId;
            var intAllianceID = (int)occupantAllianceIdLong;
            var myAllianceDiplomaticStatus = _currentDiplomaticStatuses;

            // The cache is keyed only by alliance id and is cleared before each map generation, so
            // diplomacy changes are picked up on the next update.
            if (_colorLookUptable.TryGetValue(intAllianceID, out result))
                return result;

            if (intAllianceID == allianceId)
            {
                // The own-alliance colour is returned without being cached.
                result = ColorHsb.ToRgb(MyAllianceHsbColor);
                return result;
            }
            if (allianceId == -1)
            {
                result = ColorHsb.ToRgb(GetNeutralRandomHue(intAllianceID));
                _colorLookUptable[intAllianceID] = result;
                return result;
            }
            // Without statuses the neutral colour is returned without being cached.
            if (myAllianceDiplomaticStatus == null)
                return ColorHsb.ToRgb(GetNeutralRandomHue(intAllianceID));

            foreach (var diplomaticStatus in myAllianceDiplomaticStatus)
            {
                if (diplomaticStatus.AllianceId != intAllianceID)
                    continue;

                if (diplomaticStatus.TypeId == DiplomaticStatusTypeId.Ally)
                {
                    result = ColorHsb.ToRgb(GetAllyRandomHue(intAllianceID));
                    _colorLookUptable[intAllianceID] = result;
                    return result;
                }

                if (diplomaticStatus.TypeId == DiplomaticStatusTypeId.Enemy)
                {
                    result = ColorHsb.ToRgb(GetEnemyRandomHue(intAllianceID));
                    _colorLookUptable[intAllianceID] = result;
                    return result;
                }
                // Only the first status for this alliance counts; one that is neither ally nor
                // enemy falls through to neutral.
                break;
            }

            result = ColorHsb.ToRgb(GetNeutralRandomHue(intAllianceID));
            _colorLookUptable[intAllianceID] = result;
            return result;
        }

        /// <summary>
        /// Hue, saturation and brightness are all seeded from the alliance id, so an alliance keeps
        /// the same colour across updates.
        /// </summary>
        protected ColorHsb GetNeutralRandomHue(int allianceId)
        {
            _randomizer.Set(allianceId, 20, 320, 360);
            int hue;
            // Draws again until the hue is outside 95–135, the ally band, and outside 215–255; the
            // 20–320 range already leaves out the enemy band 320–360.
            while (true)
            {
                hue = _randomizer.Next();
                if (hue >= 95 && hue <= 135) continue;
                if (hue >= 215 && hue <= 255) continue;
                break;
            }

            _randomizer.Set(allianceId, (int)NeutralSaturateRange.x, (int)NeutralSaturateRange.y, (int)NeutralSaturateRange.z);
            int s = _randomizer.Next();

            // Seeded with allianceId + 1 so that brightness is a different draw from saturation
            // when both ranges match, as they do by default (40–60).
            _randomizer.Set(allianceId + 1, (int)NeutralBritnessRange.x, (int)NeutralBritnessRange.y, (int)NeutralBritnessRange.z);
            int b = _randomizer.Next();

            return new ColorHsb(hue, s, b);
        }

        private ColorHsb GetEnemyRandomHue(int allianceId)
        {
            _randomizer.Set(allianceId, 320, 360, 360);
            return new ColorHsb { H = _randomizer.Next(), S = 75, B = 65 };
        }

        private ColorHsb GetAllyRandomHue(int allianceId)
        {
            _randomizer.Set(allianceId, 95, 135, 360);
            return new ColorHsb { H = _randomizer.Next(), S = 80, B = 80 };
        }

        /// <summary>
        /// Maps draws from a RandomCustom into [min, max) by shifting a window by exRange and
        /// rejecting draws outside it. Set configures the range and seed before each use.
        /// </summary>
        public class Randomizer
        {
            private readonly RandomCustom _random;

            private int _minParam;
            private int _min;
            private int _max;
            private int _minEx;
            private int _maxEx;

            public Randomizer(RandomCustom random)
            { _random = random; }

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
            /// Example: min 20, max 320, exRange 360 give _minEx 340 and _maxEx 680. The
            /// generator's modulus is then 1020, accepted draws lie in [360, 660), and Next returns
            /// 20..319. A negative min shifts the window up: min -10, max 10, exRange 0 accept
            /// draws in [0, 20) and return -10..9.
            /// </summary>
            private void CalculateMinMax(int min, int max, float exRange)
            {
                _minParam = Math.Abs(min >= 0 ? 0 : min);
                _min = min < 0 ? 0 : min;
                _max = max + _minParam;
                _minEx = (int)Math.Abs(_min - exRange);
                _maxEx = (int)(_max + exRange);
            }

            /// <summary>
            /// After 100 rejected draws in a row, the seed is shifted left by one to leave a
            /// sequence that keeps missing the window.
            /// </summary>
            public int Next()
            {
                int val;
                int i = 0;
                do
                {
                    if (i == 100)
                    {
                        _random.SeedSet(_random.SeedGet() << 1);
                        i = 0;
                    }
                    val = _random.Next();
                    ++i;
                }
                while (val < _min + _minEx || val >= _max + _minEx);


                return val - _minEx - _minParam;
            }
        }
        #endregion

        /// <summary>
        /// Linear congruential generator. Each step multiplies the state by 1103515245 and adds
        /// 12345, and Next returns the state divided by 65536, modulo _max.
        /// </summary>
        public class RandomCustom
        {
            private uint _next;
            protected int _max;

            public RandomCustom(int seed = 1, int max = 32768)
            {
                _next = (uint)seed;
                _max = max;
            }

            public virtual void Set(int seed = 1, int max = 32768)
            {
                _next = (uint)seed;
                _max = max;
            }

            public int MaxGet() { return _max; }
            public void MaxSet(int value) { _max = value; }
            public virtual int SeedGet() { return (int)_next; }
            public virtual void SeedSet(int value) { _next = (uint)value; }

            public virtual int Next()
            {
                // Computed in double, then cast through long to uint, so the state stays a 32-bit
                // value.
                var next = (long)(_next * 1103515245d + 12345);
                _next = (uint)next;
                return (int)((_next / 65536) % _max);
            }
        }

        /// <summary>
        /// Same recurrence in int arithmetic with its own state field, behind the overridden seed
        /// accessors. In the default unchecked context the state wraps and can go negative, so Next
        /// can return negative values, which Randomizer always rejects.
        /// </summary>
        public class AlternativeRandomCustom : RandomCustom
        {
            private int _next;

            public AlternativeRandomCustom(int seed = 1, int max = 32768) : base()
            {
                _next = seed;
                _max = max;
            }

            public override void Set(int seed = 1, int max = 32768)
            {
                _next = seed;
                _max = max;
            }

            public override int SeedGet() { return _next; }
            public override void SeedSet(int value) { _next = value; }

            public override int Next()
            {
                _next = (_next * 1103515245 + 12345);
                return  (_next / 65536) % _max;
            }
        }

        /// <summary>
        /// Read only in Bind, so a change takes effect at the next Bind.
        /// </summary>
        public bool AlternativeCustomRandom;

        /// <summary>
        /// Copies written in TowersLocationUpdated and read by GetTowerAreaColor.
        /// </summary>
        private long _myAllianceId;
        private List<DiplomaticStatus> _currentDiplomaticStatuses;
        protected Randomizer _randomizer;

        /// <summary>
        /// Extra signal per level above 1: level 5 gets 1 + 4 * 0.25 = 2 times its signal.
        /// </summary>
        public float LevelBonus = 0.25f;

        private readonly object _lock = new object();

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
            /// HSB to RGB with H in degrees and S and B in percent; alpha is always 1. Example:
            /// (120, 100, 50) gives sector 2 with f 0, so p 0, v 0.5 and t 0, returning (0, 0.5,
            /// 0).
            /// </summary>
            public static Color ToRgb(ColorHsb hsb)
            {
                float hue = hsb.H;
                float saturation = hsb.S / 100f;
                float brightness = hsb.B / 100f;

                // The modulo folds hue 360 back into sector 0.
                int hi = Convert.ToInt32(Mathf.Floor(hue / 60f)) % 6;
                float f = hue / 60f - Mathf.Floor(hue / 60f);
                float v = brightness;
                float p = brightness * (1 - saturation);
                float q = brightness * (1 - saturation * f);
                float t = brightness * (1 - (1 - f) * saturation);

                switch (hi)
                {
                    case 0:
                        return new Color(v, t, p, 1);
                    case 1:
                        return new Color(q, v, p, 1);
                    case 2:
                        return new Color(p, v, t, 1);
                    case 3:
                        return new Color(p, q, v, 1);
                    case 4:
                        return new Color(t, p, v, 1);
                    default:
                        return new Color(v, p, q, 1);
                }
            }
        }

        public ColorHsb MyAllianceHsbColor = new ColorHsb { H = 120, S = 100, B = 50 };
        /// <summary>
        /// x and y are the minimum and maximum, and z is the exRange passed to Randomizer.Set.
        /// </summary>
        public Vector3 NeutralSaturateRange = new Vector3(40, 60, 10);
        public Vector3 NeutralBritnessRange = new Vector3(40, 60, 10);
        private const float AreaOpacity = 1;

        /// <summary>
        /// Owner alliance id per cell in column-major order, written by the worker and read by the
        /// renderers.
        /// </summary>
        private readonly BetterList<long> _ownerList = new BetterList<long>();
        private readonly Dictionary<long, double> _allianceSignals = new Dictionary<long, double>();
        private readonly Dictionary<int, Color> _colorLookUptable = new Dictionary<int, Color>();
        /// <summary>
        /// Size of the last full hex rebuild; maps of equal or smaller size reuse that geometry.
        /// </summary>
        private volatile int _lastWith;
        private volatile int _lastHeight;

        /// <summary>
        /// Vertical spacing between rows, half the cell width: 10 km by default.
        /// </summary>
        public float RowHeightKm
        {
            get { return CellWidthKm / 2f; }
        }

        /// <summary>
        /// Two buffers per mesh, handed out and returned through SetGeometryRef.
        /// </summary>
        private Base.Controls.MainScene.Map.Towers.Geometry _hexMapGeometry0 = new Base.Controls.MainScene.Map.Towers.Geometry();
        private Base.Controls.MainScene.Map.Towers.Geometry _hexMapGeometry1 = new Base.Controls.MainScene.Map.Towers.Geometry();
        private Base.Controls.MainScene.Map.Towers.Geometry _bordersGeometry0 = new Base.Controls.MainScene.Map.Towers.Geometry();
        private Base.Controls.MainScene.Map.Towers.Geometry _bordersGeometry1 = new Base.Controls.MainScene.Map.Towers.Geometry();

        /// <summary>
        /// Shared between the worker thread and Update, hence volatile.
        /// </summary>
        private volatile bool _resultReady;
        private volatile bool _hexMapRegenerate;
        private volatile int _hexMapPosX;
        private volatile int _hexMapPosY;

        /// <summary>
        /// True shifts odd rows by half a cell; false shifts even rows.
        /// </summary>
        public bool EvenShift = true;
    }
}
