/*
 * Keeps a unit's video wall layout and folds parsed replies into it. ProcessNewData looks up each
 * known key in a key-to-value table and converts it with ParseBool, ParseUShort or ParseEnum. It
 * assigns each value through a setter that raises one shared change flag whenever the value
 * differs. It ends by reading ChangedSinceUpdate, which hands back that flag and clears it, so the
 * caller learns whether this reply moved any of the twelve values since the previous call.
 */
using System.Collections.Generic;

namespace RalveLin.State
{
    /// <summary>
    /// Holds the video wall layout, with change tracking.
    /// </summary>
    public class VideoWall
    {
        private bool _enabled;
        private bool _active;
        private ushort _maxRows;
        private ushort _maxColumns;
        private ushort _row;
        private ushort _column;
        private VideoWallRotation _rotate;
        private VideoWallStretch _stretch;
        private ushort _overallWidth;
        private ushort _overallHeight;
        private ushort _visibleWidth;
        private ushort _visibleHeight;
        /// <summary>
        /// Shared by all twelve setters and cleared only by the ChangedSinceUpdate getter.
        /// </summary>
        private bool _changedSinceUpdate;

        /// <summary>
        /// Only code inside the assembly can create an instance; until a reply arrives, the flags
        /// are false, counts and sizes are 0, rotation is Rotate0 and stretch is NotSet.
        /// </summary>
        internal VideoWall() { }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            internal set
            {
                // This only sets the flag; an equal value leaves an earlier change from the same
                // round still recorded.
                if (_enabled != value)
                {
                    _changedSinceUpdate = true;
                }

                _enabled = value;
            }
        }

        public bool Active
        {
            get
            {
                return _active;
            }
            internal set
            {
                if (_active != value)
                {
                    _changedSinceUpdate = true;
                }

                _active = value;
            }
        }

        public ushort MaxRows
        {
            get
            {
                return _maxRows;
            }
            internal set
            {
                if (_maxRows != value)
                {
                    _changedSinceUpdate = true;
                }

                _maxRows = value;
            }
        }

        public ushort MaxColumns
        {
            get
            {
                return _maxColumns;
            }
            internal set
            {
                if (_maxColumns != value)
                {
                    _changedSinceUpdate = true;
                }

                _maxColumns = value;
            }
        }

        public ushort Row
        {
            get
            {
                return _row;
            }
            internal set
            {
                if (_row != value)
                {
                    _changedSinceUpdate = true;
                }

                _row = value;
            }
        }

        public ushort Column
        {
            get
            {
                return _column;
            }
            internal set
            {
                if (_column != value)
                {
                    _changedSinceUpdate = true;
                }

                _column = value;
            }
        }

        public VideoWallRotation Rotate
        {
            get
            {
                return _rotate;
            }
            internal set
            {
                if (_rotate != value)
                {
                    _changedSinceUpdate = true;
                }

                _rotate = value;
            }
        }

        public VideoWallStretch Stretch
        {
            get
            {
                return _stretch;
            }
            internal set
            {
                if (_stretch != value)
                {
                    _changedSinceUpdate = true;
                }

                _stretch = value;
            }
        }

        public ushort OverallWidth
        {
            get
            {
                return _overallWidth;
            }
            internal set
            {
                if (_overallWidth != value)
                {
                    _changedSinceUpdate = true;
                }

                _overallWidth = value;
            }
        }

        public ushort OverallHeight
        {
            get
            {
                return _overallHeight;
            }
            internal set
            {
                if (_overallHeight != value)
                {
                    _changedSinceUpdate = true;
                }

                _overallHeight = value;
            }
        }

        public ushort VisibleWidth
        {
            get
            {
                return _visibleWidth;
            }
            internal set
            {
                if (_visibleWidth != value)
                {
                    _changedSinceUpdate = true;
                }

                _visibleWidth = value;
            }
        }

        public ushort VisibleHeight
        {
            get
            {
                return _visibleHeight;
            }
            internal set
            {
                if (_visibleHeight != value)
                {
                    _changedSinceUpdate = true;
                }

                _visibleHeight = value;
            }
        }

        /// <summary>
        /// Read-and-reset getter: a second read right after the first gives false, so only one
        /// reader should consume it.
        /// </summary>
        internal bool ChangedSinceUpdate
        {
            get
            {
                var changed = _changedSinceUpdate;
                _changedSinceUpdate = false;
                return changed;
            }
        }

        /// <summary>
        /// Keys missing from the reply leave their property untouched; the unit reports the
        /// rotation in degrees.
        /// </summary>
        internal bool ProcessNewData(IReadOnlyDictionary<string, string> videoWallData)
        {
            // Each key is handled on its own, so a reply holding only ACTIVE changes just Active
            // and leaves the rows, columns and sizes as they were.
            if(videoWallData.TryGetValue("ENABLED", out string enabled))
            {
                Enabled = enabled.ParseBool();
            }
            
            if(videoWallData.TryGetValue("ACTIVE", out string active))
            {
                Active = active.ParseBool();
            }
            
            if(videoWallData.TryGetValue("MAX_ROWS", out string maxRows))
            {
                // Row and column counts go through ParseUShort, so as stored here they lie between
                // 0 and 65535.
                MaxRows = maxRows.ParseUShort();
            }
            
            if(videoWallData.TryGetValue("MAX_COLUMNS", out string maxColumns))
            {
                MaxColumns = maxColumns.ParseUShort();
            }
            
            if(videoWallData.TryGetValue("ROW", out string row))
            {
                Row = row.ParseUShort();
            }
            
            if(videoWallData.TryGetValue("COLUMN", out string column))
            {
                Column = column.ParseUShort();
            }
            
            // Rotate0 is the default argument given to ParseEnum. The enum's members carry their
            // degree values, so Rotate270 is 270.
            if(videoWallData.TryGetValue("ROTATE", out string rotate))
            {
                Rotate = rotate.ParseEnum(VideoWallRotation.Rotate0);
            }
            
            if(videoWallData.TryGetValue("STRETCH", out string stretch))
            {
                // NotSet is the default argument given to ParseEnum; the tests expect the stub
                // unit's FIT to arrive as Fit.
                Stretch = stretch.ParseEnum(VideoWallStretch.NotSet);
            }
            
            if(videoWallData.TryGetValue("OVERALL_WIDTH", out string overallWidth))
            {
                // The overall and visible sizes are taken independently of each other and of the
                // row and column counts.
                OverallWidth = overallWidth.ParseUShort();
            }
            
            if(videoWallData.TryGetValue("OVERALL_HEIGHT", out string overallHeight))
            {
                OverallHeight = overallHeight.ParseUShort();
            }
            
            if(videoWallData.TryGetValue("VISIBLE_WIDTH", out string visibleWidth))
            {
                VisibleWidth = visibleWidth.ParseUShort();
            }
            
            if(videoWallData.TryGetValue("VISIBLE_HEIGHT", out string visibleHeight))
            {
                VisibleHeight = visibleHeight.ParseUShort();
            }
            // For example, with Row at 2, a reply holding ROW 1 returns true; repeating the same
            // reply returns false.
            return this.ChangedSinceUpdate;
        }
    }
}
