/*
 * Models one room: up to four mask layers, up to two far backgrounds and a main background, each
 * with its effect, plus objects, labels, doors, user events, goals and the camera. Open loads
 * effects, layers and objects from the graphics asset, starts goals and sorts objects by depth.
 * Close stops goals, unloads the same resources and clears pending delays. Each Update moves the
 * camera, fires expired delays, updates every entity and re-sorts. Draw paints the layers from
 * back to front with parallax, then applies the zoom and post-effect passes. Save writes JSON;
 * Load reads a binary stream in the same field order; LoadJson matches entries by id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Scene
{
	public string m_uid;
	/// <summary>
	/// When set, Save, Load and LoadJson all return at once, so this room's state is neither
	/// written nor restored.
	/// </summary>
	public bool m_noSave;
	public string m_music;
	public BackgroundSprite m_back;
	public bool m_backVisible;
	/// <summary>
	/// The sizes 4 and 2 are written as literals in every loop below, so these arrays and those
	/// loops must change together.
	/// </summary>
	public bool[] m_farVisibles = new bool[2];
	public bool[] m_maskVisibles = new bool[4];
	public BackgroundSprite[] m_masks = new BackgroundSprite[4];
	public BackgroundSprite[] m_farBacks = new BackgroundSprite[2];
	/// <summary>
	/// The m_postFx, m_maskFxs, m_backFx and m_farFxs fields are the room's starting effects. Reset
	/// copies them into the m_current* slots, and only the m_current* slots are loaded, drawn and
	/// saved.
	/// </summary>
	public Effect m_postFx;
	public Effect[] m_maskFxs = new Effect[4];
	public Effect m_backFx;
	public Effect[] m_farFxs = new Effect[2];
	public SceneObj m_globalObj;
	public SceneObj[] m_objects;
	public SceneLabel[] m_labels;
	public SceneDoor[] m_doors;
	public UserEvent[] m_userEvents;
	public bool m_beforeExit;
	public bool m_boundsTriggered;
	public Goal[] m_goals;
	/// <summary>
	/// Room size in document pixels. Initialize derives m_rect and m_rcAll from it.
	/// </summary>
	public int m_width;
	public int m_height;
	public int m_gridWidth;
	public int m_gridHeight;
	/// <summary>
	/// m_rcAll is the whole room in view space. m_rect is the same area clipped to the camera
	/// width, so it is narrower only when the room scrolls.
	/// </summary>
	public Rectangle m_rcAll;
	public Rectangle m_rect;
	public float[] m_maskSpeeds = new float[4];
	public float[] m_farSpeeds = new float[2];
	/// <summary>
	/// A value of 0 in m_targetZoom, set by Open, makes the next UpdateZoom snap to the player's
	/// scale instead of easing toward it.
	/// </summary>
	public float m_zoom;
	public float m_targetZoom;
	public int m_zoomOffsetX;
	public int m_zoomOffsetY;
	public Rectangle m_rcZoom;
	public bool m_hasScrolling;
	public int m_scroll;
	/// <summary>
	/// Modes handled by UpdateScrolling: -1 snaps once to the follow position, 0 follows, 1 eases
	/// toward an intro target, and 2 eases toward a follow target.
	/// </summary>
	public int m_cameraMode = -1;
	/// <summary>
	/// Runs from 0 to 1 and drives the sine-eased move from m_scrollFrom to m_scrollTo in modes 1
	/// and 2.
	/// </summary>
	public float m_scrollProgress;
	public int m_scrollFrom;
	public int m_scrollTo;
	/// <summary>
	/// While this is set, Update calls UpdateTravel instead of UpdateScrolling and UpdateZoom.
	/// </summary>
	public bool m_isTraveling;
	public int m_travelScrollFrom;
	public int m_travelScrollTo;
	public float m_travelZoomFrom;
	public float m_travelZoomTo;
	/// <summary>
	/// UpdateTravel clears m_isTraveling only when this is non-empty; otherwise the camera stays
	/// held at the travel end values.
	/// </summary>
	public string m_travelGoal = string.Empty;
	public float m_travelDuration;
	public float m_travelElapsed;
	public SceneObj m_focusObj;
	/// <summary>
	/// A value of -1 turns off the field-based follow in ComputeFollowScroll. m_fieldSize is the
	/// margin around the player, in steps of 16.
	/// </summary>
	public int m_fieldColumn = -1;
	public int m_fieldSize;
	/// <summary>
	/// Holds the same objects as m_objects ordered by ascending depth and is rebuilt by
	/// SortObjects, so it must be as long as m_objects. Hit tests walk it backwards.
	/// </summary>
	public SceneObj[] m_sortedObjects;
	public SceneObj[] m_underMaskObjects;
	public SceneObj[] m_overlayObjects;
	/// <summary>
	/// Timers counted down by Update. Close clears them, and RemoveGoalDelays removes them by name.
	/// </summary>
	public List<Delay> m_delays = new List<Delay>();
	public Effect m_currentPostFx;
	public Effect[] m_currentMaskFxs = new Effect[4];
	public Effect m_currentBackFx;
	public Effect[] m_currentFarFxs = new Effect[2];
	/// <summary>
	/// Mask fade state: a positive direction fades in, a negative one fades out and then hides the
	/// mask, and 0 means no fade. Draw advances the times, and Reset sets each alpha to 1.
	/// </summary>
	public float[] m_maskFadeDirs = new float[4];
	public float[] m_maskFadeTimes = new float[4];
	public float[] m_maskFadeDurations = new float[4];
	public float[] m_maskAlphas = new float[4];
	/// <summary>
	/// Lookup tables read by the Get* methods, which return null on a missing key.
	/// </summary>
	public Dictionary<string, SceneObj> m_objectsByUid;
	public Dictionary<Obj, SceneObj> m_objectsByObj;
	public Dictionary<int, SceneObj> m_objectsById;
	public Dictionary<string, SceneDoor> m_doorsByName;
	public Dictionary<int, SceneDoor> m_doorsById;
	public Dictionary<string, SceneLabel> m_labelsByName;
	public Dictionary<int, SceneLabel> m_labelsById;
	public Dictionary<string, Goal> m_goalsByName;

	public void Initialize()
	{
		// A room narrower than the camera is centered. For example, camera 800 and room 600 give x
		// = 100; room 1200 gives x = 0.
		m_rect.x = m_width >= G.instance.m_rectCamera.width ? 0 : (G.instance.m_rectCamera.width - m_width) / 2;
		m_rect.y = 0;
		m_rect.width = m_width;
		m_rect.height = m_height;
		
		// m_rcAll is copied before the width clip below, so it keeps the full room width that Draw
		// tiles across.
		m_rcAll = m_rect;
		if( m_rect.width > G.instance.m_rectCamera.width )
		{
			// For example, room 1200 and camera 800 clip m_rect to 800 and turn scrolling on.
			m_rect.width = G.instance.m_rectCamera.width;
			m_hasScrolling = true;
		}
		else
		{
			m_hasScrolling = false;
		}
		
		m_scroll = 0;
		m_cameraMode = 0;
		m_isTraveling = false;
	}
	
	public void Reset()
	{
		// Close runs first so the effects that are loaded now get unloaded before the m_current*
		// slots are overwritten with the starting ones.
		Close();
		
		m_currentPostFx = m_postFx;
		
		for( int i = 0; i < 4; i++ ){
			if( m_masks[i] != null ){
				m_masks[i].SetVisible( m_maskVisibles[i] );
			}
			m_currentMaskFxs[i] = m_maskFxs[i];
			m_maskFadeDirs[i] = 0f;
			m_maskAlphas[i] = 1f;
		}
		
		// m_back is used without a null check here and in Open, Close, Save, Load and Draw, while
		// masks and far backgrounds may be null.
		m_back.SetVisible( m_backVisible );
		m_currentBackFx = m_backFx;
		
		for( int j = 0; j < 2; j++ ){
			if( m_farBacks[j] != null ){
				m_farBacks[j].SetVisible( m_farVisibles[j] );
			}
			m_currentFarFxs[j] = m_farFxs[j];
		}
		
		for( int k = 0; k < m_labels.Length; k++ ){
			m_labels[k].Reset();
		}
		
		for( int l = 0; l < m_doors.Length; l++ ){
			m_doors[l].Reset();
		}
		
		for( int m = 0; m < m_objects.Length; m++ ){
			m_objects[m].Reset();
		}
		
		m_globalObj.Reset();
	}
	
	public void Save( JsonObj json )
	{
		if( m_noSave ){
			return;
		}
		
		// Effects are stored by m_uid, with an empty string when a slot has none; LoadJson
		// resolves them back through G.instance.GetEffect.
		json.AddString( "uid", m_uid );
		json.AddString( "postfx", ( m_currentPostFx == null ) ? string.Empty : m_currentPostFx.m_uid );
		
		JsonArray masks = json.AddArray( "masks" );
		for( int i = 0; i < 4; i++ ){
			JsonObj mask = masks.AddObj();
			// Empty mask slots still get an entry, so the array always has 4 items, which LoadJson
			// requires before reading it.
			mask.AddBool( "visible", ( m_masks[i] == null ) ? false : m_masks[i].IsVisible() );
			mask.AddString( "fx", ( m_currentMaskFxs[i] == null ) ? string.Empty : m_currentMaskFxs[i].m_uid );
		}
		
		JsonObj back = json.AddObj( "back" );
		back.AddBool( "visible", m_back.IsVisible() );
		back.AddString( "fx", ( m_currentBackFx == null ) ? string.Empty : m_currentBackFx.m_uid );
		
		JsonArray farbacks = json.AddArray( "farbacks" );
		for( int j = 0; j < 2; j++ ){
			JsonObj farback = farbacks.AddObj();
			farback.AddBool( "visible", ( m_farBacks[j] == null ) ? false : m_farBacks[j].IsVisible() );
			farback.AddString( "fx", ( m_currentFarFxs[j] == null ) ? string.Empty : m_currentFarFxs[j].m_uid );
		}
		
		JsonArray labels = json.AddArray( "labels" );
		for( int k = 0; k < m_labels.Length; k++ ){
			JsonObj label = labels.AddObj();
			// Labels are saved under m_key and doors under m_index as "id"; LoadJson looks them up
			// through GetLabel(int) and GetDoor(int).
			label.AddLong( "id", m_labels[k].m_key );
			label.AddLong( "sub", m_labels[k].m_word.m_sub );
		}
		
		JsonArray doors = json.AddArray( "doors" );
		for( int l = 0; l < m_doors.Length; l++ ){
			JsonObj door = doors.AddObj();
			door.AddLong( "id", m_doors[l].m_index );
			door.AddLong( "sub", m_doors[l].m_word.m_sub );
		}
		
		JsonArray objects = json.AddArray( "objects" );
		for( int m = 0; m < m_objects.Length; m++ ){
			JsonObj obj = objects.AddObj();
			// Each object writes its own entry; LoadJson later finds the object again by that
			// entry's "id".
			m_objects[m].Save( obj );
		}
	}
	
	public void Load( Asset asset )
	{
		if( m_noSave ){
			return;
		}
		
		// Reads a fixed sequence with no keys or uid: post-effect name, then a visibility bool and
		// an effect name for each mask, the back and each far background, then label bytes, door
		// bytes and the objects' own data.
		m_currentPostFx = G.instance.GetEffect( asset.ReadString() );
		for( int i = 0; i < 4; i++ ){
			if( m_masks[i] != null ){
				m_masks[i].SetVisible( asset.ReadBool() );
			}
			else {
				// The bool is still read for a missing layer so the stream stays aligned for every
				// later field.
				asset.ReadBool();
			}
			m_currentMaskFxs[i] = G.instance.GetEffect( asset.ReadString() );
		}
		
		m_back.SetVisible( asset.ReadBool() );
		m_currentBackFx = G.instance.GetEffect( asset.ReadString() );
		for( int j = 0; j < 2; j++ ){
			if( m_farBacks[j] != null ){
				m_farBacks[j].SetVisible( asset.ReadBool() );
			}
			else {
				asset.ReadBool();
			}
			m_currentFarFxs[j] = G.instance.GetEffect( asset.ReadString() );
		}
		
		for( int k = 0; k < m_labels.Length; k++ ){
			// Labels, and the doors below, are matched by array position, so their count and order
			// must be the same as when the data was written.
			m_labels[k].m_word.m_sub = asset.ReadByte();
		}
		
		for( int l = 0; l < m_doors.Length; l++ ){
			m_doors[l].m_word.m_sub = asset.ReadByte();
		}
		
		for( int m = 0; m < m_objects.Length; m++ ){
			m_objects[m].LoadBinary( asset );
		}
	}
	
	public void LoadJson( JsonObj json )
	{
		if( m_noSave ){
			return;
		}
		
		m_currentPostFx = G.instance.GetEffect( json.GetString( "postfx" ) );
		
		// A missing section leaves the current state as it is. A mask or far-background array of
		// the wrong length is skipped completely.
		JsonArray masks = json.GetArray( "masks", false );
		if( masks != null && masks.Count() == 4 ){
			for( int i = 0; i < 4; i++ ){
				JsonObj mask = masks.GetObj( i );
				if( m_masks[i] != null && mask != null ){
					m_masks[i].SetVisible( mask.GetBool( "visible" ) );
				}
				m_currentMaskFxs[i] = G.instance.GetEffect( mask.GetString( "fx" ) );
			}
		}
		
		JsonObj back = json.GetObj( "back", false );
		if( back != null ){
			m_back.SetVisible( back.GetBool( "visible" ) );
			m_currentBackFx = G.instance.GetEffect( back.GetString( "fx" ) );
		}
		
		JsonArray farbacks = json.GetArray( "farbacks", false );
		if( farbacks != null && farbacks.Count() == 2 ){
			for( int j = 0; j < 2; j++ ){
				JsonObj farback = farbacks.GetObj( j );
				if( m_farBacks[j] != null && farback != null ){
					m_farBacks[j].SetVisible( farback.GetBool( "visible" ) );
				}
				m_currentFarFxs[j] = G.instance.GetEffect( farback.GetString( "fx" ) );
			}
		}
		
		JsonArray labels = json.GetArray( "labels", false );
		if( labels != null ){
			for( int k = 0; k < labels.Count(); k++ ){
				JsonObj label = labels.GetObj( k );
				if( label != null ){
					// Entries are matched by id, so they may come in any order, and ids that are
					// unknown to this room are ignored.
					SceneLabel lb = GetLabel( label.GetInt( "id" ) );
					if( lb != null ){
						lb.m_word.m_sub = label.GetInt( "sub" );
					}
				}
			}
		}
		
		JsonArray doors = json.GetArray( "doors", false );
		if( doors != null ){
			for( int l = 0; l < doors.Count(); l++ ){
				JsonObj door = doors.GetObj( l );
				if( door != null ){
					SceneDoor dr = GetDoor( door.GetInt( "id" ) );
					if( dr != null ){
						dr.m_word.m_sub = door.GetInt( "sub" );
					}
				}
			}
		}
		
		JsonArray objects = json.GetArray( "objects", false );
		if( objects != null ){
			for( int m = 0; m < objects.Count(); m++ ){
				JsonObj obj = objects.GetObj( m );
				if( obj != null ){
					SceneObj so = GetObject( obj.GetInt( "id" ) );
					if( so != null ){
						so.LoadJson( obj );
					}
				}
			}
		}
	}
	
	public void Open()
	{
		// If the graphics asset cannot be opened, nothing is loaded and the camera fields are not
		// reset.
		Asset asset = G.OpenAsset( G.m_appFileNameGraphics );
		if( asset == null ){
			return;
		}
		
		// An empty m_music leaves the current song playing; Close likewise stops music only when
		// this room has its own.
		if( m_music != string.Empty ){
			G.instance.m_music.m_name = m_music;
			G.instance.m_music.Play( 1f );
			G.instance.m_songPlaying = G.instance.m_music;
		}
		
		if( m_currentPostFx != null ){
			m_currentPostFx.Load();
		}
		for( int i = 0; i < 4; i++ ){
			if( m_currentMaskFxs[i] != null ){
				m_currentMaskFxs[i].Load();
			}
		}
		if( m_currentBackFx != null ){
			m_currentBackFx.Load();
		}
		for( int j = 0; j < 2; j++ ){
			if( m_currentFarFxs[j] != null ){
				m_currentFarFxs[j].Load();
			}
		}
		
		// The layers, objects and global object all read from the one asset in this order, so they
		// must stay in step with how the file is laid out.
		m_back.Load( asset );
		for( int k = 0; k < 4; k++ ){
			if( m_masks[k] != null ){
				m_masks[k].Load( asset );
			}
		}
		for( int l = 0; l < 2; l++ ){
			if( m_farBacks[l] != null ){
				m_farBacks[l].Load( asset );
			}
		}
		
		for( int m = 0; m < m_objects.Length; m++ ){
			m_objects[m].Load( asset );
		}
		
		m_globalObj.Load( asset );
		
		// Objects whose state m_iDisplay is -1 are reported to SetObjVisible with the room uid when the
		// room opens.
		for( int n = 0; n < m_objects.Length; n++ ){
			if( m_objects[n].m_iDisplay == -1 ){
				G.instance.SetObjVisible( m_uid, m_objects[n].m_obj.m_uid, true );
			}
		}
		
		for( int o = 0; o < m_goals.Length; o++ ){
			m_goals[o].Start();
		}
		
		// Sorting here fills m_sortedObjects before the first Draw or hit test.
		SortObjects();
		
		asset.Close();
		
		// Mode -1 and a target zoom of 0 make the first update snap the scroll and zoom to the
		// player instead of easing.
		m_cameraMode = -1;
		m_zoom = 1.0f;
		m_targetZoom = 0.0f;
		m_zoomOffsetX = 0;
		m_zoomOffsetY = 0;
		m_isTraveling = false;
		m_fieldColumn = -1;
	}
	
	public void Close( Scene nextScene = null )
	{
		// Goals stop first; nextScene is passed on to every object's Unload.
		foreach( Goal goal in m_goals ){
			goal.Stop();
		}
		
		if( m_currentPostFx != null ){
			m_currentPostFx.Unload();
		}
		for( int i = 0; i < 4; i++ ){
			if( m_currentMaskFxs[i] != null ){
				m_currentMaskFxs[i].Unload();
			}
		}
		if( m_currentBackFx != null ){
			m_currentBackFx.Unload();
		}
		for( int j = 0; j < 2; j++ ){
			if( m_currentFarFxs[j] != null ){
				m_currentFarFxs[j].Unload();
			}
		}
		
		// Clearing the delays keeps timers from this room from firing after it closes.
		m_delays.Clear();
		
		m_back.Unload();
		for( int k = 0; k < 4; k++ ){
			if( m_masks[k] != null ){
				m_masks[k].Unload();
			}
		}
		for( int l = 0; l < 2; l++ ){
			if( m_farBacks[l] != null ){
				m_farBacks[l].Unload();
			}
		}
		
		foreach( SceneObj sceneObj in m_objects ){
			sceneObj.Unload( nextScene );
		}
		
		m_globalObj.Unload( nextScene );
		
		if( m_music != string.Empty ){
			G.instance.m_music.Stop();
			G.instance.m_songPlaying = null;
		}
	}
	
	// ID lookup
	
	public SceneObj GetObject( string uid )
	{
		// An empty uid returns null without a lookup, and an unknown uid also gives null. The
		// other lookups below follow the same null-on-miss rule.
		if( uid == string.Empty ){
			return null;
		}
		SceneObj so;
		if( !m_objectsByUid.TryGetValue( uid, out so ) ){
			return null;
		}
		return so;
	}
	
	public SceneObj GetObject( Obj obj )
	{
		if( obj == null ){
			return null;
		}
		SceneObj so;
		if( !m_objectsByObj.TryGetValue( obj, out so ) ){
			return null;
		}
		return so;
	}
	
	public SceneObj GetObject( int id )
	{
		SceneObj so;
		if( !m_objectsById.TryGetValue( id, out so ) ){
			return null;
		}
		return so;
	}
	
	public SceneDoor GetDoor( string name )
	{
		if( name == string.Empty ){
			return null;
		}
		SceneDoor dr;
		if( !m_doorsByName.TryGetValue( name, out dr ) ){
			return null;
		}
		return dr;
	}
	
	public SceneDoor GetDoor( int id )
	{
		SceneDoor dr;
		if( !m_doorsById.TryGetValue( id, out dr ) ){
			return null;
		}
		return dr;
	}
	
	public SceneLabel GetLabel( string name )
	{
		if( name == string.Empty ){
			return null;
		}
		SceneLabel lb;
		if( !m_labelsByName.TryGetValue( name, out lb ) ){
			return null;
		}
		return lb;
	}
	
	public SceneLabel GetLabel( int id )
	{
		SceneLabel lb;
		if( !m_labelsById.TryGetValue( id, out lb ) ){
			return null;
		}
		return lb;
	}
	
	public Goal GetGoal( string name )
	{
		if( name == string.Empty ){
			return null;
		}
		Goal goal;
		if( !m_goalsByName.TryGetValue( name, out goal ) ){
			return null;
		}
		return goal;
	}
	
	// objects
	
	public SceneObj GetObjectAt( int xView, int yView, bool excludePlayer )
	{
		// test if the coordinates are on the screen
		if( !G.instance.m_rectCamera.Contains( xView, yView ) ){
			return null;
		}
		// test if the coordinates are not on the interface
		if( G.instance.m_inventoryOpen && yView > m_rect.height - G.instance.m_costumeIconHeight ){
			return null;
		}
		
		// Walking from the end of m_sortedObjects means the object drawn last, the one in front,
		// is tested first and wins.
		Player player = G.instance.GetCurrentPlayer();
		
		for( int i = m_sortedObjects.Length - 1; i >= 0; i-- ){
			SceneObj sceneObj = m_sortedObjects[i];
			
			// don't handle hidden objects
			if( sceneObj.m_iDisplay != 1 ){
				continue;
			}
			
			// exclude the player if asked
			if( excludePlayer && player != null && sceneObj == player.m_SceneObj ){
				continue;
			}
			
			// Fixed objects, and objects whose word text is empty, can only be hit through a
			// sub-object rectangle. Other objects are tried through sub-objects first, then
			// through their rectangle and hit box.
			bool isFixed = sceneObj.m_obj.m_backGround;
			bool hasHotspot = ( sceneObj.m_obj.m_word.GetText().Length != 0 );
			bool hasSubObj = ( sceneObj.m_obj.m_subObjs.Length != 0 );
			
			// object is fixed, or it has no hotspot
			if( isFixed || !hasHotspot ){
				// no sub object
				if( !hasSubObj ){
					continue;
				}
				// test sub objects
				if( GetSubObjectAt( sceneObj, xView, yView ) == null ){
					continue;
				}
				return sceneObj;
			}
			// has sub object
			else if( hasSubObj && GetSubObjectAt( sceneObj, xView, yView ) != null ){
				return sceneObj;
			}
			
			// test if the coordinates are within the rectangle
			if( !sceneObj.m_rectPosition.Contains( xView, yView ) ){
				continue;
			}
			// test collision frame
			if( !sceneObj.m_obj.m_skipHitBox ){
				// The hit box is a 1-bit-per-pixel mask read most significant bit first. A frame
				// or hit box that is missing rejects the object.
				Frame frame = sceneObj.GetFrame();
				if( frame == null || frame.m_hitBox == null ){
					continue;
				}
				int xFrame = xView - sceneObj.m_rectPosition.x;
				int yFrame = yView - sceneObj.m_rectPosition.y;
				// The view offset is divided by the object's scale to get pixel coordinates
				// inside the unscaled frame.
				xFrame = (int)( xFrame / sceneObj.m_scale );
				yFrame = (int)( yFrame / sceneObj.m_scale );
				// Row-major pixel index. For example, with AABB width 40 and frame point (5,2),
				// index 85 reads byte 10 and tests bit 1<<2. An index beyond the mask leaves the
				// hit standing.
				int index = yFrame * frame.m_aabb.width + xFrame;
				if( index >= 0 && index / 8 < frame.m_hitBox.m_mask.Length ){
					byte value = frame.m_hitBox.m_mask[ index / 8 ];
					if( ( value & ( 1 << ( 7 - ( index % 8 ) ) ) ) == 0 ){
						continue;
					}
				}
			}
			
			// the object has been found
			return sceneObj;
		}
		
		return null;
	}
	
	public SubObj GetSubObjectAt( SceneObj sceneObj, int xView, int yView )
	{
		// Uses the same view-to-frame conversion as GetObjectAt. m_subObjRects is indexed in step
		// with m_subObjs, and each test is half-open. The first containing rectangle wins.
		if( sceneObj == null || sceneObj.m_obj.m_subObjs.Length == 0 ){
			return null;
		}
		Frame frame = sceneObj.GetFrame();
		if( frame == null ){
			return null;
		}
		int xFrame = xView - sceneObj.m_rectPosition.x;
		int yFrame = yView - sceneObj.m_rectPosition.y;
		xFrame = (int)( xFrame / sceneObj.m_scale );
		yFrame = (int)( yFrame / sceneObj.m_scale );
		
		for( int i = 0; i < sceneObj.m_obj.m_subObjs.Length; i++ ){
			if( xFrame >= frame.m_subObjRects[i].x && yFrame >= frame.m_subObjRects[i].y &&
			    xFrame < frame.m_subObjRects[i].Right() && yFrame < frame.m_subObjRects[i].Bottom() )
			{
				return sceneObj.m_obj.m_subObjs[i];
			}
		}
		return null;
	}
	
	// labels

	public SceneLabel GetLabelAt( int xView, int yView, bool forward )
	{
		// test if the coordinates are on the screen
		if( !G.instance.m_rectCamera.Contains( xView, yView ) ){
			return null;
		}
		// test if the coordinates are not on the interface
		if( G.instance.m_inventoryOpen && yView > m_rect.height - G.instance.m_costumeIconHeight ){
			return null;
		}
		
		// Returns the first label in array order whose m_jumpToSearchingDirection equals forward,
		// whose rectangle contains the point and whose word text is non-empty.
		foreach( SceneLabel sceneLabel in m_labels ){
			// not the good depth
			if( sceneLabel.m_jumpToSearchingDirection != forward ){
				continue;
			}
			// test the rectangle
			if( !sceneLabel.m_rect.Contains( xView, yView ) ){
				continue;
			}
			// test if the label works
			if( sceneLabel.m_word.GetText() == string.Empty ){
				continue;
			}
			return sceneLabel;
		}
		
		return null;
	}
	
	// doors
	
	public SceneDoor GetDoorAt( int xView, int yView )
	{
		// test if the coordinates are on the screen
		if( !G.instance.m_rectCamera.Contains( xView, yView ) ){
			return null;
		}
		// test if the coordinates are not on the interface
		if( G.instance.m_inventoryOpen && yView > m_rect.height - G.instance.m_costumeIconHeight ){
			return null;
		}
		
		// Works like GetLabelAt without the direction filter; the first matching door in array
		// order wins.
		foreach( SceneDoor sceneDoor in m_doors ){
			// test the rectangle
			if( !sceneDoor.m_rect.Contains( xView, yView ) ){
				continue;
			}
			// test if the door works
			if( sceneDoor.m_word.GetText() == string.Empty ){
				continue;
			}
			return sceneDoor;
		}
		
		return null;
	}
	
	// coordinate transformation
	
	public int ToViewX( int x, bool useScroll=true )
	{
		// For example, with m_rect.x 100, scroll 0 and x 50 the result is 150. In a scrolling room
		// with m_rect.x 0, scroll 200 and x 500 it is 300. Passing false drops the scroll, which
		// ComputeScroll relies on.
		if( useScroll ){
			return m_rect.x + x - m_scroll;
		}
		return m_rect.x + x;
	}
	
	public int ToViewY( int y )
	{
		return m_rect.y + y;
	}
	
	public void ToView( ref Point pt )
	{
		pt.x = ToViewX( pt.x );
		pt.y = ToViewY( pt.y );
	}
	
	public void ToView( ref Rectangle rc )
	{
		// Only the origin moves; width and height stay the same.
		rc.x = ToViewX( rc.x );
		rc.y = ToViewY( rc.y );
	}
	
	public int ToDocX( int x )
	{
		// Inverse of ToViewX: view 300 with scroll 200 maps back to 500.
		return x - m_rect.x + m_scroll;
	}
	
	public int ToDocY( int y )
	{
		return y - m_rect.y;
	}
	
	public void ToDoc( ref Point pt )
	{
		pt.x = ToDocX( pt.x );
		pt.y = ToDocY( pt.y );
	}
	
	public void ToDoc( ref Rectangle rc )
	{
		rc.x = ToDocX( rc.x );
		rc.y = ToDocY( rc.y );
	}
	
	// coordinate transformation with zoom
	
	public int ToZoomX( int x )
	{
		// Scales around the screen center. With camera width 800 and zoom 1.5, UpdateZoomRect sets
		// m_zoomOffsetX to 200, so x 400 becomes 600 - 200 = 400 and the center stays fixed.
		x -= m_scroll;
		x = (int)( x * m_zoom );
		return x + ( (int)( m_rect.x * m_zoom ) - m_zoomOffsetX );
	}
	
	public int ToZoomY( int y )
	{
		y = (int)( y * m_zoom );
		return y + ( m_rect.y - m_zoomOffsetY );
	}
	
	public int FromZoomX( int x )
	{
		// Inverse of ToZoomX: 400 + 200 = 600, divided by 1.5, gives 400. Integer truncation can
		// lose a pixel on a round trip.
		x -= ( (int)( m_rect.x * m_zoom ) - m_zoomOffsetX );
		x = (int)( x / m_zoom );
		return x + m_scroll;
	}
	
	public int FromZoomY( int y )
	{
		y -= ( m_rect.y - m_zoomOffsetY );
		return (int)( y / m_zoom );
	}
	
	// sorting objects
	
	public int FindSortIndex( int z, int length )
	{
		// Binary search over the first length entries of m_sortedObjects. On an equal key it
		// returns that entry's index, so the new object goes in front of it. For example, keys
		// [10,20,30] with z 25 return 2, and z 20 returns 1.
		int left = 0;
		int right = length;
		while( right - left > 0 ){
			int middle = ( left + right ) / 2;
			int value;
			// Objects with m_colliderEnabled sort as depth 100000, so they stay after every normal
			// object.
			if( m_sortedObjects[middle].m_colliderEnabled ){
				value = 100000;
			}
			else {
				value = m_sortedObjects[middle].m_depthY + m_sortedObjects[middle].m_animDepth;
			}
			if( z == value ){
				return middle;
			}
			if( z < value ){
				right = middle;
			}
			else {
				left = middle + 1;
			}
		}
		if( left >= length ){
			return length;
		}
		int val;
		if( m_sortedObjects[left].m_colliderEnabled ){
			val = 100000;
		}
		else {
			val = m_sortedObjects[left].m_depthY + m_sortedObjects[left].m_animDepth;
		}
		if( z < val ){
			return left;
		}
		return left + 1;
	}
	
	// goals
	
	public void RemoveGoalDelays( Goal goal )
	{
		for( int i = 0; i < m_delays.Count; i++ ){
			// Removes every delay whose name matches the goal uid, whatever its type. The i--
			// keeps the next entry from being skipped after RemoveAt.
			if( G.Compare( m_delays[ i ].m_name, goal.m_uid ) == 0 ){
				m_delays.RemoveAt( i );
				i--;
			}
		}
	}
	
	// camera
	
	public void ResetCamera()
	{
		m_cameraMode = 0;
	}

	public void StartCameraIntro( int x, bool leftSide )
	{
		// Mode 1 eases from the current scroll to the target; it stays at the end position until
		// another call changes m_cameraMode.
		m_cameraMode = 1;
		m_scrollProgress = 0.0f;
		m_scrollFrom = m_scroll;
		m_scrollTo = ComputeScroll( x, leftSide );
	}
	
	public void UpdateCameraFollow()
	{
		Player player = G.instance.GetCurrentPlayer();
		if( player == null || player.m_SceneObj == null || !player.m_scrolling ){
			return;
		}
		
		int to = ComputeFollowScroll( player.m_SceneObj.GetX(), true );
		
		// the destination has not changed
		if( to == m_scroll ){
			// Progress is restarted only when the mode or the target changes, so calling this
			// every frame in mode 2 does not freeze the transition.
			m_cameraMode = 0;
		}
		else if( ( m_cameraMode != 2 ) || ( to != m_scrollTo ) ){
			m_cameraMode = 2;
			m_scrollProgress = 0.0f;
			m_scrollFrom = m_scroll;
			m_scrollTo = to;
		}
	}
	
	public int ComputeScroll( int x, bool leftSide )
	{
		// For example, with m_width 1200, camera 800 and m_rect.x 0, x 1000 gives 1000, clamped to
		// 400 when leftSide is true. When leftSide is false, 1000 - 800 gives 200.
		if( x < 0 ){
			x = 0;
		}
		else if( x > m_width ){
			x = m_width;
		}
		
		int xCoor = ToViewX( x, false );
		int width = ToViewX( m_width, false );
		
		int to = xCoor;
		if( !leftSide ){
			to -= G.instance.m_rectCamera.width;
		}
		if( to < 0 ){
			to = 0;
		}
		else if( to > width - G.instance.m_rectCamera.width ){
			to = width - G.instance.m_rectCamera.width;
		}
		
		return to;
	}
	
	public int ComputeFollowScroll( int x, bool useField )
	{
		int xView = ToViewX( x, false );
		int length = ToViewX( m_width, false );
		int max = length - G.instance.m_rectCamera.width;
		
		int to = 0;
		// follow the player
		if( useField && m_fieldColumn != -1 ){
			// Field mode keeps the player's margin inside a window centered on the column. For
			// example, with column 50, m_rect width 800 and fieldSize 2, screen is 808 and right
			// is 1208. x 1200 has marginRight 1232, so to = 832; minus 400 gives 432.
			int screen = m_fieldColumn * 16 + 8;
			int left = screen - m_rect.width/2;
			int right = screen + m_rect.width/2;
			int marginLeft = x - m_fieldSize*16;
			int marginRight = x + m_fieldSize*16;
			if( marginLeft < left ){
				to = screen - ( left - marginLeft );
			}
			else if( marginRight > right ){
				to = screen + ( marginRight - right );
			}
			else {
				to = screen;
			}
			to = ToViewX( to, false );
			to -= G.instance.m_rectCamera.width/2;
		}
		// follow the center of the player
		else {
			// Centered mode: x 1000 with camera 800 gives 600, then the clamp to [0, max] is
			// applied.
			to = xView - G.instance.m_rectCamera.width/2;
		}
		
		if( to < 0 ){
			to = 0;
		}
		else if( to > max ){
			to = max;
		}
		
		return to;
	}
	
	// test if a sprite is out of the room

	public bool IsOutOfRoom( int x, int width )
	{
		// Used to skip tiles that lie wholly outside m_rect; tiles touching it are still drawn.
		return ( x > m_rect.Right() || x + width < 0 );
	}
	
	// advance scripting
	
	public bool RunAdvanceEvents()
	{
		bool found = false;
		for( int i = 0; i < m_userEvents.Length; i++ ){
			// Every type-22 event runs, whatever its parameters; the return value tells whether
			// any ran.
			if( m_userEvents[ i ].m_type != 22 ){
				continue;
			}
			m_userEvents[ i ].m_actions.Execute();
			found = true;
		}
		return found;
	}
	
	public void OnRoomClick( int xDoc, int yDoc )
	{
		for( int i = 0; i < m_userEvents.Length; i++ ){
			if( m_userEvents[ i ].m_type != 17 ){
				continue;
			}
			if( G.Compare( m_userEvents[ i ].m_param1, m_uid ) == 0 ){
				// Among type-17 events for this room, an empty param2 runs on any click. Otherwise
				// param2 is "x1,y1,x2,y2" in document coordinates with a half-open test, and
				// int.Parse throws on non-numeric parts.
				if( m_userEvents[ i ].m_param2 == string.Empty ){
					m_userEvents[ i ].m_actions.Execute();
				}
				else {
					string[] pos = m_userEvents[ i ].m_param2.Split( new char[]{ ',' } );
					// For example, "100,50,200,150" fires for (150,100) but not for (200,100).
					if( pos.Length == 4 && 
					   xDoc >= int.Parse( pos[0] ) && xDoc < int.Parse( pos[2] ) &&
					   yDoc >= int.Parse( pos[1] ) && yDoc < int.Parse( pos[3] ) )
					{
						m_userEvents[ i ].m_actions.Execute();
					}
				}
			}
		}
	}
	
	// user events
	
	public void OnLabel( SceneLabel label )
	{
		RaiseUserEvent( 3, label.m_uid, string.Empty, false, false, null );
	}
	
	public void OnUseObjectOnLabel( Obj obj, SceneLabel label )
	{
		// When no room event matches, even with wildcards, the player's own type-6 handler for
		// this object with "*" runs instead.
		if( ! RaiseUserEvent( 6, obj.m_uid, label.m_uid, false ) ){
			Player player = G.instance.GetCurrentPlayer();
			if( player != null ){
				player.CallEvent( 6, obj.m_uid, "*", false );
			}
		}
	}
	
	public void OnDoor( SceneDoor door )
	{
		RaiseUserEvent( 4, door.m_uid, string.Empty, false, false, null );
	}
	
	public void OnObjectEvent( Obj obj, string name )
	{
		RaiseUserEvent( 11, obj.m_uid, name, false, false, null );
	}
	
	public bool RaiseUserEvent( int type, string param1, string param2, bool alreadyFound=false, bool twice=false, Variable result=null )
	{
		// Every matching event runs, not only the first. result starts at "0" and ends holding the
		// last non-zero return value.
		if( result != null ){
			result.m_value = "0";
		}
		
		bool found = false;
		for( int i = 0; i < m_userEvents.Length; i++ ){
			if( m_userEvents[ i ].m_type == type &&
			    G.Compare( m_userEvents[ i ].m_param1, param1 ) == 0 &&
			    G.Compare( m_userEvents[ i ].m_param2, param2 ) == 0 ){
				found = true;
				int ret = m_userEvents[ i ].m_actions.Execute();
				if( result != null && ret != 0 ){
					result.m_value = ret.ToString();
				}
			}
		}
		// For type 5 with twice set, events with the two parameters swapped also run. For example,
		// a call with ("door","key") also fires an event stored as ("key","door").
		if( twice && type == 5 ){
			for( int i = 0; i < m_userEvents.Length; i++ ){
				if( m_userEvents[ i ].m_type == type &&
				    G.Compare( m_userEvents[ i ].m_param1, param2 ) == 0 &&
				    G.Compare( m_userEvents[ i ].m_param2, param1 ) == 0 ){
					found = true;
					int ret = m_userEvents[ i ].m_actions.Execute();
					if( result != null && ret != 0 ){
						result.m_value = ret.ToString();
					}
				}
			}
		}
		// Wildcards apply only when nothing matched and alreadyFound is false: first param1 exact
		// with param2 "*", then, only if that finds nothing, both "*".
		if( !found && !alreadyFound ){
			for( int i = 0; i < m_userEvents.Length; i++ ){
				if( m_userEvents[ i ].m_type == type &&
				   G.Compare( m_userEvents[ i ].m_param1, param1 ) == 0 &&
				   m_userEvents[ i ].m_param2 == "*" ){
					found = true;
					int ret = m_userEvents[ i ].m_actions.Execute();
					if( result != null && ret != 0 ){
						result.m_value = ret.ToString();
					}
				}
			}
			if( !found ){
				for( int i = 0; i < m_userEvents.Length; i++ ){
					if( m_userEvents[ i ].m_type == type &&
					   m_userEvents[ i ].m_param1 == "*" &&
					   m_userEvents[ i ].m_param2 == "*" ){
						found = true;
						int ret = m_userEvents[ i ].m_actions.Execute();
						if( result != null && ret != 0 ){
							result.m_value = ret.ToString();
						}
					}
				}
			}
		}
		return found;
	}
	
	public void SortObjects()
	{
		// This is an insertion sort into m_sortedObjects, searching only the first i slots that
		// are already sorted. m_sortIndex keeps each object's slot, but only for the object just
		// placed; objects shifted right keep their old m_sortIndex.
		for( int i = 0; i < m_objects.Length; i++ ){
			// Keys are computed as in FindSortIndex, so both must use the same depth formula.
			int index = FindSortIndex( m_objects[ i ].m_colliderEnabled ? 100000 : m_objects[ i ].m_depthY + m_objects[ i ].m_animDepth, i );
			if( index != i ){
				for( int j = i; j > index; j-- ){
					m_sortedObjects[ j ] = m_sortedObjects[ j - 1 ];
				}
			}
			m_sortedObjects[ index ] = m_objects[ i ];
			m_sortedObjects[ index ].m_sortIndex = index;
		}
	}
	
	public void UpdateZoom()
	{
		Player player = G.instance.GetCurrentPlayer();
		if( player == null || player.m_SceneObj == null ){
			return;
		}
		
		// The target zoom is the player's scale at its current Y.
		float zoom = player.m_SceneObj.GetScaleAt( player.m_SceneObj.GetY() );
		if( m_targetZoom != 0f && player.m_smooth ){
			// Smooth mode moves the zoom by 0.05 * deltaTime per call toward the target and clamps
			// it so it never overshoots.
			float speed = 0.05f * G.instance.m_deltaTime;
			m_targetZoom = zoom;
			if( Mathf.Abs( m_targetZoom - m_zoom ) < 0.0001f ){
				m_zoom = m_targetZoom;
			}
			else if( m_zoom < m_targetZoom ){
				m_zoom += speed;
				if( m_zoom > m_targetZoom ){
					m_zoom = m_targetZoom;
				}
			}
			else {
				m_zoom -= speed;
				if( m_zoom < m_targetZoom ){
					m_zoom = m_targetZoom;
				}
			}
		}
		else {
			m_zoom = zoom;
			m_targetZoom = zoom;
		}
		
		// At exactly 1 the offsets are cleared and m_rcZoom is not recomputed; Draw skips the zoom
		// pass at 1.
		if( m_zoom == 1.0f ){
			m_targetZoom = 1.0f;
			m_zoomOffsetX = 0;
			m_zoomOffsetY = 0;
			return;
		}
		
		UpdateZoomRect();
	}
	
	public void UpdateZoomRect()
	{
		Rectangle rcScreen = G.instance.m_rectCamera;
		
		float width = rcScreen.width * m_zoom;
		float height = rcScreen.height * m_zoom;
		
		m_rcZoom.width = (int)Mathf.Round( width );
		m_rcZoom.height = (int)Mathf.Round( height );
		
		// For example, a camera of 800x600 at the origin with zoom 1.5 gives m_rcZoom
		// (-200,-150,1200,900), a scaled quad centered on the screen.
		m_zoomOffsetX = (int)Mathf.Round( ( width - rcScreen.width ) / 2.0f );
		m_zoomOffsetY = (int)Mathf.Round( ( height - rcScreen.height ) / 2.0f );
		
		m_rcZoom.x = rcScreen.x - m_zoomOffsetX;
		m_rcZoom.y = rcScreen.y - m_zoomOffsetY;
	}
	
	public void UpdateScrolling()
	{
		if( !m_hasScrolling ){
			return;
		}
		Player player = G.instance.GetCurrentPlayer();
		if( player == null || player.m_SceneObj == null || !player.m_scrolling ){
			return;
		}
		switch( m_cameraMode ){
		case -1:
			m_cameraMode = 0;
			m_scroll = ComputeFollowScroll( player.m_SceneObj.GetX(), true );
			break;
		case 0:
			if( player.m_smooth ){
				// The sine and cosine weights add up to 1, so speed blends m_speedX and m_speedY
				// by the angle. At angle 0 it is m_speedY * scale * 0.7. The step is truncated to
				// an int, so a small speed can leave the scroll unchanged.
				float hSpeed = Mathf.Abs( Mathf.Sin( player.m_SceneObj.m_angle ) );
				float vSpeed = Mathf.Abs( Mathf.Cos( player.m_SceneObj.m_angle ) );
				float speedSum = hSpeed + vSpeed;
				float rateH = hSpeed / speedSum;
				float rateV = vSpeed / speedSum;
				float speed = ( player.m_SceneObj.m_speedX * rateH + player.m_SceneObj.m_speedY * rateV ) * player.m_SceneObj.m_scale;
				speed *= 0.7f; // the value has been determined by testing
				int to = ComputeFollowScroll( player.m_SceneObj.GetX(), true );
				// the camera has to move to the right
				if( m_scroll < to ){
					m_scroll += (int)( speed * G.instance.m_deltaTime );
					if( m_scroll > to ){
						m_scroll = to;
					}
				}
				// the camera has to move to the left
				else {
					m_scroll -= (int)( speed * G.instance.m_deltaTime );
					if( m_scroll < to ){
						m_scroll = to;
					}
				}
			}
			else {
				m_scroll = ComputeFollowScroll( player.m_SceneObj.GetX(), true );
			}
			break;
		case 1:
			m_scrollProgress += G.instance.m_deltaTime * 1.0f;
			if( m_scrollProgress > 1.0f ){
				m_scrollProgress = 1.0f;
			}
			// Sine easing slows down near the end. At progress 0.5 the camera is about 0.707 of
			// the way.
			m_scroll = G.LerpInt( Mathf.Sin( m_scrollProgress * Mathf.PI/2.0f ), m_scrollFrom, m_scrollTo );
			break;
		case 2:
			// Retargeting first may reset progress to 0; the mode returns to 0 only once progress
			// reaches 1.
			UpdateCameraFollow();
			m_scrollProgress += G.instance.m_deltaTime * 1.0f;
			if( m_scrollProgress > 1.0f ){
				m_scrollProgress = 1.0f;
			}
			m_scroll = G.LerpInt( Mathf.Sin( m_scrollProgress * Mathf.PI/2.0f ), m_scrollFrom, m_scrollTo );
			if( m_scrollProgress == 1.0f ){
				m_cameraMode = 0;
			}
			break;
		}
	}
	
	public void UpdateTravel()
	{
		if( !m_isTraveling ){
			return;
		}
		
		m_travelElapsed += G.instance.m_deltaTime;
		// A non-positive duration jumps straight to the end values.
		float ratio = ( m_travelDuration <= 0f ) ? 1f : G.Clamp( m_travelElapsed / m_travelDuration ); // security
		ratio = G.Ease( ratio, 0f, 1f, true, true );
		
		// For example, a scroll from 0 to 400 at an eased ratio of 0.5 gives 200; the zoom is
		// interpolated the same way.
		m_scroll = m_travelScrollFrom + (int)( ( m_travelScrollTo - m_travelScrollFrom ) * ratio );
		m_zoom = m_travelZoomFrom + ( m_travelZoomTo - m_travelZoomFrom ) * ratio;
		UpdateZoomRect();
		
		if( ratio == 1.0f && m_travelGoal != string.Empty ){
			m_isTraveling = false;
			Goal goal = GetGoal( m_travelGoal );
			// The goal resumes only if it is still running.
			if( goal != null && goal.m_runId != -1 ){
				goal.Resume();
			}
		}
	}

	public void Update()
	{
		// camera
		if( m_isTraveling ){
			UpdateTravel();
		}
		else {
			UpdateScrolling();
			UpdateZoom();
		}
		
		// remove pending delays
		List<Delay> actions = null;
		// Expired delays are collected first and run after the scan. Delays added by their actions
		// are therefore only checked from the next Update.
		for( int i = 0; i < m_delays.Count; i++ ){
			m_delays[ i ].m_elapsed += G.instance.m_deltaTime;
			if( m_delays[ i ].m_elapsed >= m_delays[ i ].m_duration ){
				if( actions == null ){
					actions = new List<Delay>();
				}
				actions.Add( m_delays[ i ] );
				m_delays.RemoveAt( i );
				i--;
			}
		}
		// process actions
		if( actions != null ){
			for( int i = 0; i < actions.Count; i++ ){
				switch( actions[ i ].m_type ){
				case Delay.EVENT:
					// EVENT delays raise type-18 events keyed by the delay name.
					RaiseUserEvent( 18, actions[ i ].m_name, string.Empty, false, false, null );
					break;
				case Delay.GOAL:
					Goal goal = GetGoal( actions[ i ].m_name );
					// A GOAL delay fires only if the goal's current run id equals the one stored,
					// so delays from an earlier run, or with the default -1, are dropped.
					if( goal != null && goal.m_runId != -1 && goal.m_runId == actions[ i ].m_goalId ){
						goal.RunFrom( actions[ i ].m_goalState );
					}
					break;
				default:
					break;
				}
			}
			actions = null;
		}
		
		// objects
		foreach( SceneLabel sceneLabel in m_labels ){
			sceneLabel.Update();
		}
		foreach( SceneDoor sceneDoor in m_doors ){
			sceneDoor.Update();
		}
		foreach( SceneObj sceneObj in m_objects ){
			sceneObj.Update();
		}
		m_globalObj.Update();
		
		// Depths are refreshed after all updates, then the objects are re-sorted for Draw and hit
		// tests.
		foreach( SceneObj sceneObj in m_objects ){
			sceneObj.UpdateDepth();
		}
		
		SortObjects();
		
		// was it just before an exit?
		if( m_beforeExit ){
			// A type-14 event is raised on every Update while m_beforeExit is set.
			RaiseUserEvent( 14, m_uid, string.Empty, false, false, null );
		}
	}
	
	public void Draw()
	{
		Rectangle rc = m_rcAll;
		int left = rc.x;
		// Scroll as a fraction of the scrollable range, used for layers whose speed is 0. Example:
		// room 1200 wide, view 800, scroll 200 gives 0.5. A room that does not scroll gives 0.
		float pos = m_rcAll.width > m_rect.width ? (float)m_scroll / (float)( m_rcAll.width - m_rect.width ) : 0.0f;
		
		// Far backgrounds are drawn from index 1 down to 0, so index 0 ends up in front.
		for( int i = 1; i >= 0; i-- ){
			if( m_farBacks[i] != null && m_farBacks[i].IsVisible() ){
				Rectangle rcFar = rc;
				rcFar.height = m_rect.height;
				// The tile width keeps the image's aspect ratio at room height, and tiles repeat
				// rightward until m_rcAll ends. For example, a 400x300 image at height 600 gives
				// tiles 800 wide.
				float ratio = m_farBacks[i].m_width / (float)m_farBacks[i].m_height;
				rcFar.width = (int)( ratio * rcFar.height );
				// At speed 0 the layer crosses its extra width in step with pos. For example,
				// width 1600, view 800 and pos 0.5 shift it by 400. Otherwise it shifts by scroll
				// * speed, so 200 * 0.5 gives 100.
				if( m_farSpeeds[i] == 0.0f ){
					rcFar.x = left - (int)( ( rcFar.width - m_rect.width ) * pos );
				}
				else {
					rcFar.x = left - (int)( m_scroll * m_farSpeeds[i] );
				}
				
				// draw the far background
				while( rcFar.x < m_rcAll.Right() ){
					if( !IsOutOfRoom( rcFar.x, rcFar.width ) ){
						G.m_graphicsDevice.Draw( m_farBacks[i], rcFar, m_currentFarFxs[i] );
					}
					rcFar.x += rcFar.width;
				}
			}
		}
		
		// The main background moves one-for-one with the scroll.
		rc.x = left - m_scroll;
		if( m_back.IsVisible() && !IsOutOfRoom( rc.x, rc.width ) ){
			G.m_graphicsDevice.Draw( m_back, rc, m_currentBackFx );
		}
		
		// Only objects with m_blendingMode NORMAL that are not m_colliderEnabled are drawn here,
		// under the masks; the others come from m_underMaskObjects or m_overlayObjects.
		foreach( SceneObj sceneObj in m_sortedObjects ){
			if( sceneObj.m_blendingMode == BLENDMODE.NORMAL && !sceneObj.m_colliderEnabled ){
				sceneObj.Draw();
			}
		}
		foreach( SceneObj sceneObj in m_underMaskObjects ){
			sceneObj.Draw();
		}
		
		for( int i = 3; i >= 0; i-- ){
			if( m_masks[i] != null && m_masks[i].IsVisible() ){
				float alpha = m_maskAlphas[i];
				// Fades advance in Draw, and only while the mask is visible. For example, fading
				// in with duration 2 and time 0.5 gives alpha 0.25 before easing. A finished
				// fade-out hides the mask.
				if( m_maskFadeDirs[i] != 0.0f ){
					m_maskFadeTimes[i] += G.instance.m_deltaTime;
					if( m_maskFadeTimes[i] >= m_maskFadeDurations[i] ){
						m_maskFadeTimes[i] = m_maskFadeDurations[i];
					}
					if( m_maskFadeDirs[i] > 0.0f ){
						alpha = m_maskFadeTimes[i] / m_maskFadeDurations[i];
						if( alpha >= 1.0f ){
							m_maskFadeDirs[i] = 0.0f;
						}
					}
					else {
						alpha = 1.0f - m_maskFadeTimes[i] / m_maskFadeDurations[i];
						if( alpha <= 0.0f ){
							m_maskFadeDirs[i] = 0.0f;
							m_masks[i].SetVisible( false );
						}
					}
					alpha = G.Ease( G.Clamp( alpha ), 0.0f, 1.0f, true, true );
				}
				
				for( int j = 0; j < m_masks[i].GetPartCount(); j++ )
				{
					// The flag chooses between white with alpha and RGB scaled by alpha; the
					// colour is set on every part's material.
					if( G.instance.m_key0to4ClickOptions ){
						m_masks[i].m_parts[ j ].m_material.color = new Color( 1.0f, 1.0f, 1.0f, alpha );
					}
					else {
						m_masks[i].m_parts[ j ].m_material.color = new Color( alpha, alpha, alpha, alpha );
					}
				}
				Rectangle rcClose = rc;
				rcClose.height = m_rect.height;
				float ratio = m_masks[i].m_width / (float)m_masks[i].m_height;
				rcClose.width = (int)( ratio * rcClose.height );
				if( m_maskSpeeds[i] == 0.0f ){
					rcClose.x = left - (int)( ( rcClose.width - m_rect.width ) * pos );
				}
				else {
					rcClose.x = left - (int)( m_scroll * m_maskSpeeds[i] );
				}
				
				// draw the mask
				while( rcClose.x < m_rcAll.Right() ){
					if( !IsOutOfRoom( rcClose.x, rcClose.width ) ){
						G.m_graphicsDevice.Draw( m_masks[i], rcClose, m_currentMaskFxs[i] );
					}
					rcClose.x += rcClose.width;
				}
			}
		}
		
		// test zoom
		if( m_zoom != 1.0f ){
			// The texture returned by SetRenderTarget is drawn as a quad over m_rcZoom and then
			// released.
			RenderTexture frame = G.SetRenderTarget( G.GetRenderTexture() );
			G.m_quadRender.mainTexture = frame;
			
			G.m_graphicsDevice.Draw( G.m_quadRender, m_rcZoom, 1.0f );
			
			G.m_quadRender.mainTexture = null;
			G.ReleaseRenderTexture( frame );
		}
		
		// effect
		if( m_currentPostFx != null ){
			// The post effect is drawn from the frame texture over a cleared screen, after the
			// zoom pass.
			RenderTexture frame = G.SetRenderTarget( G.GetRenderTexture() );
			G.ClearScreen();
			
			G.m_graphicsDevice.DrawEffect( frame, m_currentPostFx );
			G.ReleaseRenderTexture( frame );
		}
		
		// Overlay objects come after both passes, so neither the zoom nor the post effect touches
		// them.
		foreach( SceneObj sceneObj in m_overlayObjects ){
			sceneObj.Draw();
		}

		// hide the invisible part of the screen
		if( m_rect.x > 0 ){
			// Black bars cover the sides of a narrow room. For example, camera 800 and zoomed
			// width 599 give diff 201, so the left bar is 100 wide and the right one 101.
			int width = (int)( m_rect.width * m_zoom );
			int diff = G.instance.m_rectCamera.width - width;
			int widthL = diff / 2;
			int widthR = diff / 2 + diff % 2;
			
			G.m_graphicsDevice.Draw( G.m_blackMaterial, new Rectangle( 0, 0, widthL, G.instance.m_rectCamera.height ), 1.0f );
			G.m_graphicsDevice.Draw( G.m_blackMaterial, new Rectangle( G.instance.m_rectCamera.width - widthR, 0, widthR, G.instance.m_rectCamera.height ), 1.0f );
		}
	}
	
	/// <summary>
	/// The end of a dialog lets the scene and the player advance (events of type 22).
	/// </summary>
	public void OnDialogueClose()
	{
		RunAdvanceEvents();
		Player player = G.instance.GetCurrentPlayer();
		if( player != null ){
			player.RunAdvanceEvents();
		}
	}
	
	public void DrawInfos()
	{
		// Labels are drawn first, then object subtitles in depth order, then the global object's
		// subtitle on top.
		foreach( SceneLabel sceneLabel in m_labels ){
			sceneLabel.Draw();
		}
		foreach( SceneObj sceneObj in m_sortedObjects ){
			sceneObj.DrawSubtitle();
		}
		m_globalObj.DrawSubtitle();
	}
}

/// <summary>
/// A timer in Scene.m_delays. Update adds deltaTime to m_elapsed and fires the delay once it
/// reaches m_duration. EVENT raises a type-18 event named m_name. GOAL restarts the goal named
/// m_name at m_goalState, but only when m_goalId matches the goal's run id.
/// </summary>
public class Delay
{
	public const int EVENT = 1;
	public const int GOAL = 2;

	public int m_type;
	public float m_duration;
	public float m_elapsed;
	public string m_name;
	
	/// <summary>
	/// Left at -1 by the constructor; in that state a GOAL delay never fires, since Update requires
	/// m_runId != -1.
	/// </summary>
	public int m_goalId = -1; // goal id
	public int m_goalState = -1;
	
	public Delay( int type, float duration, string name )
	{
		m_type = type;
		m_duration = duration;
		m_name = name;
	}
}
