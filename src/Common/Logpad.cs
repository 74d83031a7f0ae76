using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// Registry of the values, collections, time lists and actions that game code shows in the Logpad window, by key "Section.Title"
    /// </summary>
    public static class Logpad
    {
        /// <summary>
        /// There is one entry per key. Object is weak so the Logpad doesn't keep the value alive,
        /// and LastStrValue keeps its text from the last Log.
        /// </summary>
        public class LogInfo
        {
            public string Section;
            public string Title;
            public Type Type;
            public WeakReference Object;
            public string LastStrValue;
            public bool IsPlaying;
        }

        /// <summary>
        /// A mark of a time list: the segment Label starts at Time (millenium timestamp)
        /// </summary>
        public class TimeInfo
        {
            public TimeSpan Time;
            public string Label;
            public Color Color;
        }

        private static readonly Dictionary<string, LogInfo> _objects = new Dictionary<string, LogInfo>();

        /// <summary>
        /// Returns a snapshot, so callers may Log or Remove while enumerating.
        /// </summary>
        public static IEnumerable<LogInfo> Objects
        {
            get { return _objects.Values.ToList(); }
        }

        /// <summary>
        /// Shows obj (a value, a collection, a List of TimeInfo or an Action) under the key "Section.Title"; the object is held weakly
        /// </summary>
        public static void Log( string key , object obj )
        {
            var info = Get( key );
            if ( info == null )
            {
                int dot = key.IndexOf( '.' );
                // The section is the text before the first dot and the title is the rest. "a.b.c"
                // gives section "a" and title "b.c". A key without a dot has section "" and keeps
                // the whole key as title.
                info = _objects[Key( key )] = new LogInfo { Section = dot < 0 ? "" : key.Substring( 0 , dot ) , Title = key.Substring( dot + 1 ) };
            }
            // A null object is stored as type object with an empty text.
            info.Type = obj == null ? typeof( object ) : obj.GetType();
            info.Object = new WeakReference( obj );
            info.LastStrValue = obj == null ? "" : obj.ToString();
        }

        public static void Remove( string key )
        {
            _objects.Remove( Key( key ) );
        }

        /// <summary>
        /// Starts (or resumes) the time list of the key with a "Play" mark
        /// </summary>
        public static void Play( string key )
        {
            Mark( key , "Play" , Color.green , true );
        }

        /// <summary>
        /// Ends the running segment of the time list of the key with a "Pause" mark
        /// </summary>
        public static void Pause( string key )
        {
            Mark( key , "Pause" , Color.grey , false );
        }

        public static void TimeClear( string key )
        {
            var info = Get( key );
            ( info?.Object.Target as List<TimeInfo> )?.Clear();
            if ( info != null ) info.IsPlaying = false;
        }

        private static void Mark( string key , string label , Color color , bool playing )
        {
            var info = Get( key );
            var list = info?.Object.Target as List<TimeInfo>;
            // A mark is added only if the key holds a live List of TimeInfo. Repeating Play or
            // Pause adds no mark.
            if ( list == null || info.IsPlaying == playing ) return;
            list.Add( new TimeInfo { Time = TimeUtils.GetMilleniumTimestamp() , Label = label , Color = color } );
            info.IsPlaying = playing;
        }

        // "Title" and ".Title" are the same key (no section)
        private static string Key( string key )
        {
            return key.StartsWith( "." ) ? key.Substring( 1 ) : key;
        }

        private static LogInfo Get( string key )
        {
            LogInfo info;
            return _objects.TryGetValue( Key( key ) , out info ) ? info : null;
        }
    }
}
