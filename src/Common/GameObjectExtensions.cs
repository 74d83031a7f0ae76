using System;

using UnityEngine;
using System.Linq;

namespace EVLETEC.Wonderland
{
    public static class GameObjectExtensions
    {
        #region Editor

        /// <summary>
        /// Hooks set from editor code. While unset, the setters do nothing and the getters return
        /// false or null.
        /// </summary>
        public static Action<Type, bool> SetGizmosVisibility_injection;
        public static Func<Type, bool> GetGizmosVisibility_injection;
        public static Action<Type, bool> SetIconVisibility_injection;
        public static Func<Type, bool> GetIconVisibility_injection;
        public static Action<UnityEngine.Object, Texture2D> SetEditorIconTexture_injection;
        public static Action<UnityEngine.Object, string> SetEditorIconPath_injection;
        public static Func<UnityEngine.Object, Texture2D> GetEditorIcon_injection;
        public static Func<UnityEngine.Object, Texture2D> GetEditorPreview_injection;
        public static Action<UnityEngine.Object> RemoveEditorIcon_injection;

        /// <summary>
        /// Set if the gizmos of the object are drawn or not
        /// </summary>
        public static void SetGizmosVisibility( this UnityEngine.Object obj , bool visible )
        {
            SetGizmosVisibility_injection?.Invoke( obj.GetType() , visible );
        }

        /// <summary>
        /// Check if the gizmos of the object are drawn or not
        /// </summary>
        public static bool GetGizmosVisibility( this UnityEngine.Object obj )
        {
            return GetGizmosVisibility_injection == null ? false : GetGizmosVisibility_injection( obj.GetType() );
        }

        /// <summary>
        /// Set if the icon of the object is displayed or not
        /// </summary>
        public static void SetIconVisibility( this UnityEngine.Object obj , bool visible )
        {
            SetIconVisibility_injection?.Invoke( obj.GetType() , visible );
        }

        /// <summary>
        /// Check if the icon of the object is displayed or not
        /// </summary>
        public static bool GetIconVisibility( this UnityEngine.Object obj )
        {
            return GetIconVisibility_injection == null ? false : GetIconVisibility_injection( obj.GetType() );
        }

        /// <summary>
        /// Set the icon of the object
        /// </summary>
        public static void SetIcon( this UnityEngine.Object obj , Texture2D texture )
        {
            SetEditorIconTexture_injection?.Invoke( obj , texture );
        }

        /// <summary>
        /// Set the icon of the object
        /// </summary>
        public static void SetIcon( this UnityEngine.Object obj , string texturePath )
        {
            SetEditorIconPath_injection?.Invoke( obj , texturePath );
        }

        /// <summary>
        /// Get the icon of the object
        /// </summary>
        public static Texture2D GetIcon( this UnityEngine.Object obj )
        {
            return GetEditorIcon_injection?.Invoke( obj );
        }

        /// <summary>
        /// Get the preview of the object
        /// </summary>
        public static Texture2D GetPreview( this UnityEngine.Object obj )
        {
            return GetEditorPreview_injection?.Invoke( obj );
        }

        /// <summary>
        /// Remove the icon of the object
        /// </summary>
        public static void RemoveIcon( this UnityEngine.Object obj )
        {
            RemoveEditorIcon_injection?.Invoke( obj );
        }

        #endregion

        /// <summary>
        /// Find a transform on a Transform
        /// </summary>
        public static Transform Find( this Transform trs , string gameObjectName , bool recursive )
        {
            // Non-recursive mode uses Transform.Find, which takes a slash path. Recursive mode
            // matches plain names depth-first, testing each child before that child's descendants.
            if ( !recursive )
                return trs.Find( gameObjectName );
            else
            {
                Transform   result = null;
                for ( int k = 0 ; k < trs.childCount ; ++k )
                {
                    result = trs.GetChild( k );
                    if ( result.name == gameObjectName )
                        return result;
                    result = result.Find( gameObjectName , true );
                    if ( result != null )
                        return result;
                }
                // Reached only without a match, so this is always null.
                return result;
            }
        }

        /// <summary>
        /// Get or Create a transform child GameObject that already exists
        /// </summary>
        public static Transform GetOrCreateChild( this GameObject go , string path )
        {
            // The whole path is tried first. Otherwise it is walked segment by segment, and empty
            // segments are dropped, so "a//b/" becomes "a","b". A path made only of slashes
            // returns null.
            var child = go.transform.Find( path );
            if ( child != null )
                return child;
            else
            {
                var names = path.Split( '/' ).Where( s => s.Length > 0 ).ToList();
                if ( names.Count == 0 )
                    return null;
                else
                {
                    // An existing first segment is reused, and a new GameObject is created and
                    // then parented under go.
                    child = go.transform.Find( names[ 0 ] ) ?? new GameObject( names[ 0 ] ).transform;
                    child.SetParent( go.transform );
                    if ( names.Count == 1 )
                        return child;
                    else
                        return child.gameObject.GetOrCreateChild( string.Join( "/" , names.ToArray() , 1 , names.Count - 1 ) );
                }
            }
        }

        public static Transform GetOrCreateChild( this Component comp , string path )
        {
            return comp.gameObject.GetOrCreateChild( path );
        }

        /// <summary>
        /// Add a new component if doesn't exist, otherwise return the
        /// one attached on the GameObject.
        /// </summary>
        public static T GetOrAddComponent< T >( this Component comp ) where T: Component
        {
            T c = comp.GetComponent<T>();

            if ( c == null )
            {
                c = comp.gameObject.AddComponent<T>();
            }

            return c;
        }

        public static T GetOrAddComponent< T >( this GameObject go ) where T: Component
        {
            T c = go.GetComponent<T>();

            if ( c == null )
            {
                c = go.AddComponent<T>();
            }

            return c;
        }

        /// <summary>
        /// Removes a component by destroying it if inside a game, or deleting it if used in an editor script
        /// </summary>
        public static bool RemoveComponent< T >( this Component comp ) where T : Component
        {
            T component = comp.GetComponent<T>();
            if ( component != null)
            {
                // Edit mode uses DestroyImmediate. In play mode Destroy is deferred, so the
                // component stays findable until the end of the frame. Only the first T is
                // removed.
                if ( Application.isEditor && !Application.isPlaying )
                    UnityEngine.Object.DestroyImmediate( component );
                else
                    UnityEngine.Object.Destroy( component );
                return true;
            }
            return false;
        }

        public static bool RemoveComponent< T >( this GameObject go ) where T : Component
        {
            return go.transform.RemoveComponent<T>();
        }

        public static bool RemoveComponents< T >( this Component comp ) where T : Component
        {
            // The components are copied to a list before destroying. The return value tells
            // whether any T existed.
            var components = comp.GetComponents<T>().ToList();
            
            if ( Application.isEditor && !Application.isPlaying )
            {
                foreach( T component in components )
                {
                    UnityEngine.Object.DestroyImmediate( component );
                }
            }
            else
            {
                foreach( T component in components )
                {
                    UnityEngine.Object.Destroy( component );
                }
            }
            return components.Count > 0;
        }

        public static bool RemoveComponents< T >( this GameObject go ) where T : Component
        {
            return go.transform.RemoveComponents<T>();
        }

        /// <summary>
        /// Get the first component found on the parents of the GameObject that pass a test
        /// </summary>
        public static T GetComponentInParents< T >( this GameObject go , Func< T , bool > test = null ) where T : Component
        {
            return go.transform.GetComponentInParents<T>( test );
        }

        /// <summary>
        /// Get the first component found on the parents of the GameObject that pass a test
        /// </summary>
        public static T GetComponentInParents< T >( this Component comp , Func< T , bool > test = null ) where T : Component
        {
            return comp.transform.GetComponentInParents<T>( test );
        }

        /// <summary>
        /// Get the first component found on the parents of the GameObject that pass a test
        /// </summary>
        public static T GetComponentInParents< T >( this Transform tr , Func< T , bool > test = null ) where T : Component
        {
            // The search starts at the parent, so the object's own components are ignored. The
            // nearest parent wins, and only the first T on each parent is tested.
            if ( tr.parent == null )
            {
                return null;
            }
            T   c = tr.parent.GetComponent< T >();

            if ( test != null && c != null && !test( c ) )
            {
                c = null;
            }
            if ( c != null )
            {
                return c;
            }
            return tr.parent.GetComponentInParents< T >( test );
        }

        /// <summary>
        /// Get all the components found on the parents of the GameObject that pass a test
        /// </summary>
        public static T[] GetComponentsInParents< T >( this GameObject go , Func< T , bool > test = null ) where T : Component
        {
            return go.transform.GetComponentsInParents<T>( test );
        }

        /// <summary>
        /// Get all the components found on the parents of the GameObject that pass a test
        /// </summary>
        public static T[] GetComponentsInParents< T >( this Component comp , Func< T , bool > test = null ) where T : Component
        {
            return comp.transform.GetComponentsInParents<T>( test );
        }

        /// <summary>
        /// Get all the components found on the parents of the GameObject that pass a test
        /// </summary>
        public static T[] GetComponentsInParents< T >( this Transform tr , Func< T , bool > test = null ) where T : Component
        {
            // Results run from the nearest parent to the root.
            T[] retval = new T[ 0 ];
            if ( tr.parent == null )
            {
                return retval;
            }
            if ( test == null )
            {
                retval = retval.Concat( tr.parent.GetComponents<T>() ).ToArray();
            }
            else
            {
                var l = tr.parent.GetComponents<T>().ToList();
                l.RemoveAll( c => !test(c) );
                retval = retval.Concat( l ).ToArray(); 
            }
            return retval.Concat( tr.parent.GetComponentsInParents<T>( test ) ).ToArray();
        }

        /// <summary>
        /// Get the last component found in the parents of the GameObject that pass a test
        /// </summary>
        public static T LastComponentInParents< T >( this GameObject go , Func< T , bool > test = null ) where T : Component
        {
            return go.transform.LastComponentInParents<T>( test );
        }

        /// <summary>
        /// Get the last component found in the parents of the GameObject that pass a test
        /// </summary>
        public static T LastComponentInParents< T >( this Component comp , Func< T , bool > test = null ) where T : Component
        {
            return comp.transform.LastComponentInParents<T>( test );
        }

        /// <summary>
        /// Get the last component found in the parents of the GameObject that pass a test
        /// </summary>
        public static T LastComponentInParents< T >( this Transform tr , Func< T , bool > test = null ) where T : Component
        {
            if ( tr.parent == null )
            {
                return null;
            }
            // Recurses to the root before checking this level, so the farthest matching parent
            // wins.
            T   c = tr.parent.LastComponentInParents< T >( test );
            if ( c != null )
            {
                return c;
            }
            // Only the first T on each parent is tested.
            c = tr.parent.GetComponent< T >();
            if ( c != null )
            {
                if ( test == null || test( c ) )
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Set active/Inactive all direct children of a GameObject
        /// </summary>
        public static void SetAllChildrenActive(this GameObject go, bool active)
        {
            // Direct children only. Grandchildren keep their own active state.
            foreach ( Transform child in go.transform )
                child.gameObject.SetActive( active );
        }

        /// <summary>
        /// Set the layer of a GameObject (optionally on all its children too)
        /// </summary>
        public static void SetLayer(this GameObject go, string layerName, bool recursive = false)
        {
            // layerName must name an existing layer, because NameToLayer returns -1 otherwise.
            go.layer = LayerMask.NameToLayer(layerName);

            if ( recursive )
                for ( int i = 0 ; i < go.transform.childCount ; ++i )
                    go.transform.GetChild( i ).gameObject.SetLayer( layerName , true );
        }

        /// <summary>
        /// Get a layer mask that contains all of the layers 'go' can collide with
        /// </summary>
        public static int GetLayerMask(this GameObject go)
        {
            int mask = 0;

            // Bit k is set when go's layer collides with layer k. For example, colliding only with
            // layers 0 and 3 gives 9. Bit 31 makes the result negative.
            for ( int k = 0 ; k < 32 ; ++k )
                if ( !Physics.GetIgnoreLayerCollision( go.layer,k ) )
                    mask |= ( 1 << k );

            return mask;
        }

        /// <summary>
        /// Get a layer mask that contains all of the layers 'go' can collide with (2D version)
        /// </summary>
        public static int GetLayerMask2D(this GameObject go)
        {
            int mask = 0;

            // Same as GetLayerMask, but read from the Physics2D collision matrix.
            for ( int k = 0 ; k < 32 ; ++k )
                if ( !Physics2D.GetIgnoreLayerCollision( go.layer,k ) )
                    mask |= ( 1 << k );

            return mask;
        }
    }
}
