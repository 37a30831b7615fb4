/*
 * Saves and restores the cache settings, CacheTimeout and Marked, of the instruments on a Channel,
 * keyed by each instrument's Qualifier. GenerateSnapshot copies the current values into a
 * dictionary, and ApplySnapshot writes them back only to instruments that have an entry, leaving
 * the others unchanged. UnmarkAllInstruments and MarkInstrument change the marks directly; all
 * members are static.
 */
#region using
using System.Collections.Generic;
using SapiLayer1;
#endregion

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Keeps track of instrument cache info
    /// </summary>
    public class CacheInfo
    {
        /// <summary>
        /// Holds one instrument's cache timeout and mark, fixed at construction since no setters
        /// exist.
        /// </summary>
        public CacheInfo(int cacheTime, bool marked)
        {
            this.cacheTime = cacheTime;
            this.marked = marked;
        }
        #region Interface
        public int CacheTime
        {
            get
            {
                return cacheTime;
            }
        }

        public bool Marked
        {
            get
            {
                return marked;
            }
        }
        #endregion

        #region ( Data )
        private int cacheTime;
        private bool marked;
        #endregion ( Data )
    }

    public sealed class InstrumentCacheManager
    {
        private InstrumentCacheManager()
        {
        }

        #region Class Methods

        /// <summary>
        /// Dictionary.Add throws ArgumentException if two instruments on the channel report the
        /// same qualifier.
        /// </summary>
        public static Dictionary<string, CacheInfo> GenerateSnapshot( Channel channel )
        {
            Dictionary<string, CacheInfo> dictionary = new Dictionary<string, CacheInfo>( );
            
            foreach ( Instrument instrument in channel.Instruments )
            {
                CacheInfo cacheInfo = new CacheInfo( instrument.CacheTimeout, instrument.Marked );
                string qualifier = instrument.Qualifier;
                dictionary.Add( qualifier, cacheInfo );
            }
            return dictionary;
        }

        public static void ApplySnapshot( Channel channel, Dictionary<string, CacheInfo> snapshot )
        {
            foreach ( Instrument instrument in channel.Instruments )
            {
                CacheInfo cacheInfo;
                // TryGetValue leaves cacheInfo null for a qualifier missing from the snapshot, so
                // instruments added after the snapshot was taken keep their current settings.
                snapshot.TryGetValue( instrument.Qualifier, out cacheInfo );
                if ( cacheInfo != null )
                {
                    instrument.Marked = cacheInfo.Marked;
                    instrument.CacheTimeout = cacheInfo.CacheTime;
                }
            }
        }

        public static void UnmarkAllInstruments( Channel channel )
        {
            foreach ( Instrument instrument in channel.Instruments )
            {
                instrument.Marked = false;
            }
        }

        public static void MarkInstrument( Channel channel, string qualifier, ushort cacheTime )
        {
            // Looked up by qualifier; nothing changes when the indexer yields null.
            Instrument inst = channel.Instruments[qualifier];
            if ( inst != null )
            {
                inst.CacheTimeout = cacheTime;
                inst.Marked = true;
            }
        }

        #endregion Class Methods
    }
}
