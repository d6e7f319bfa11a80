/*
 * Holds one playable character's state: its inventory of objects, scroll flags, last scene and
 * position, the scene object it walks with, and its user events. Reset clears that state, Save and
 * LoadJson or LoadBinary write it out and read it back, and both loaders pass item ids through
 * AddItem so each item's sprites are loaded from the graphics asset. PickInventoryObj and Draw
 * share one slot mapping, in which slot n shows item m_inventoryScroll + n from rectangle
 * m_rectInventory[n + 1]. CallEvent runs matching user events, with wildcard fallbacks. Draw also
 * renders the path of the router from GetRouter as lines and quads.
 */
using System.Collections.Generic;
using UnityEngine;

public class Player
{
    /// <summary>
    /// IsEmpty is true while this is empty. Save writes it, but neither loader reads it back.
    /// </summary>
    public string m_uid = string.Empty;
    /// <summary>
    /// When set, AddItem and RemoveItem only change the list and skip loading or unloading sprites.
    /// </summary>
    public bool m_dump;
    public bool m_defaultScrolling = true;
    public bool m_defaultSmooth = true;
    /// <summary>
    /// Gates GetRouter, so when false no path is drawn and ClearPath does nothing.
    /// </summary>
    public bool m_useUnderObject;
    public bool m_scrolling;
    public bool m_smooth;
    /// <summary>
    /// Scanned by RunAdvanceEvents and CallEvent, so it must be assigned before either runs.
    /// </summary>
    public UserEvent[] m_usersEvents;
    public Sprite m_icon;
    public List<Obj> m_inventory = new List<Obj>();
    public Obj m_obj;
    public SceneObj m_SceneObj;
    /// <summary>
    /// Index of the inventory item shown in the first slot. ClampInventoryScroll keeps it between 0
    /// and the item count minus the slot count.
    /// </summary>
    public int m_inventoryScroll;
    public Scene m_lastScene;
    /// <summary>
    /// Reset sets both coordinates to -1. Save writes them as longs, and LoadBinary reads them as
    /// unsigned ints.
    /// </summary>
    public int m_lastX1K = -1;
    public int m_lastY1K = -1;
    /// <summary>
    /// Selects which of the two m_meshes Draw fills next. It flips between 0 and 1 after each path
    /// draw.
    /// </summary>
    public int m_meshIndex;
    public UnityEngine.Mesh[] m_meshes = new UnityEngine.Mesh[2];
    /// <summary>
    /// Rebuilt on every path draw, with four vertices, four UVs and six triangle indices for each
    /// drawn cell.
    /// </summary>
    public Vector3[] m_vertices;
    public Vector2[] m_uvs;
    public int[] m_triangles;

    /// <summary>
    /// Resets to an empty inventory. Each held item gets Unload on m_sprite and m_spriteEffect
    /// before the list is cleared. Scroll flags return to their defaults m_defaultScrolling and
    /// m_defaultSmooth.
    /// </summary>
    public void Reset()
    {
        Unload();
        m_SceneObj = null;
        // Unlike RemoveItem, this unloads every held item's sprites even when m_dump is set.
        for (int i = 0; i < m_inventory.Count; i++)
        {
            if (m_inventory[i].m_sprite != null)
                m_inventory[i].m_sprite.Unload();
            if (m_inventory[i].m_spriteEffect != null)
                m_inventory[i].m_spriteEffect.Unload();
        }
        m_inventory.Clear();
        m_obj = null;
        m_scrolling = m_defaultScrolling;
        m_smooth = m_defaultSmooth;
        m_lastScene = null;
        m_lastX1K = -1;
        m_lastY1K = -1;
    }

    public void Save(JsonObj json)
    {
        json.AddString("uid", m_uid);
        json.AddBool("scroll", m_scrolling);
        json.AddBool("smooth", m_smooth);
        // A missing object or scene is written as an empty id, and the loaders pass that id to
        // GetObj or GetScene.
        json.AddString("obj", m_obj == null ? string.Empty : m_obj.m_uid);
        json.AddString("lastScene", m_lastScene == null ? string.Empty : m_lastScene.m_uid);
        json.AddLong("lastX1K", m_lastX1K);
        json.AddLong("lastY1K", m_lastY1K);
        // Only item ids are stored, in inventory order, and LoadJson adds them back in the same
        // order.
        JsonArray jsonArray = json.AddArray("items");
        for (int i = 0; i < m_inventory.Count; i++)
        {
            jsonArray.AddString(m_inventory[i].m_uid);
        }
    }

    /// <summary>
    /// Fields are read in fixed order: two bools, item id, count, item ids, scene id, two ints. It
    /// must match the writer exactly. m_uid is not read here.
    /// </summary>
    public void LoadBinary(Asset asset)
    {
        m_scrolling = asset.ReadBool();
        m_smooth = asset.ReadBool();
        m_obj = G.instance.GetObj(asset.ReadString());
        int i = asset.ReadUInt();
        for (int j = 0; j < i; j++)
        {
            // Items are appended to the current list, and ones already held are skipped, so the
            // inventory matches the saved one only if it was cleared first, for example by Reset.
            AddItem(G.instance.GetObj(asset.ReadString()));
        }
        m_lastScene = G.instance.GetScene(asset.ReadString());
        m_lastX1K = asset.ReadUInt();
        m_lastY1K = asset.ReadUInt();
    }

    /// <summary>
    /// Items are optional. Without "items" the list is left as is. Ids are added through AddItem, so
    /// duplicates already held are skipped.
    /// </summary>
    public void LoadJson(JsonObj json)
    {
        m_scrolling = json.GetBool("scroll");
        m_smooth = json.GetBool("smooth");
        m_obj = G.instance.GetObj(json.GetString("obj"));
        m_lastScene = G.instance.GetScene(json.GetString("lastScene"));
        m_lastX1K = json.GetInt("lastX1K");
        m_lastY1K = json.GetInt("lastY1K");
        JsonArray jsonArray = json.GetArray("items", false);
        if (jsonArray == null)
            return;
        for (int i = 0; i < jsonArray.Count(); i++)
        {
            AddItem(G.instance.GetObj(jsonArray.GetString(i)));
        }
    }

    public void Load()
    {
    }

    public void Unload()
    {
        m_inventoryScroll = 0;
    }

    public bool IsEmpty()
    {
        return m_uid == string.Empty;
    }

    /// <summary>
    /// Null and already held items are ignored. In dump mode the item is listed without loading its
    /// resources. If the graphics file cannot be opened, the item is still added.
    /// </summary>
    public void AddItem(Obj obj)
    {
        // RemoveItem calls ClampInventoryScroll, but this method does not; adding items never
        // makes the offset too large.
        if (obj == null)
            return;
        if (m_inventory.IndexOf(obj) != -1)
            return;
        m_inventory.Add(obj);
        if (m_dump)
            return;
        // The graphics asset is opened and closed again for every item added.
        Asset asset = G.OpenAsset(G.m_appFileNameGraphics);
        if (asset != null)
        {
            if (obj.m_sprite != null)
                obj.m_sprite.Load(asset);
            if (obj.m_spriteEffect != null)
                obj.m_spriteEffect.Load(asset);
            asset.Close();
        }
    }

    public void RemoveItem(Obj obj)
    {
        // Items that are not held, null included, return here with nothing changed.
        int index = m_inventory.IndexOf(obj);
        if (index == -1)
            return;
        m_inventory.RemoveAt(index);
        // The offset is clamped before the dump check, so it stays in range in dump mode too.
        ClampInventoryScroll();
        if (m_dump)
            return;
        if (obj.m_sprite != null)
            obj.m_sprite.Unload();
        if (obj.m_spriteEffect == null)
            return;
        obj.m_spriteEffect.Unload();
    }

    public bool HasItem(Obj obj)
    {
        if (obj == null)
            return false;
        return m_inventory.IndexOf(obj) != -1;
    }

    /// <summary>
    /// Clamps m_inventoryScroll so the last page is full. With 5 slots and 8 items, freeSlots is -3
    /// and an offset of 6 becomes 3. When all items fit, the offset is 0.
    /// </summary>
    public void ClampInventoryScroll()
    {
        // A negative offset becomes 0 without looking at the item count.
        if (m_inventoryScroll < 0)
        {
            m_inventoryScroll = 0;
        }
        else
        {
            int freeSlots = G.instance.m_rectInventoryLeftMax - m_inventory.Count;
            if (freeSlots >= 0)
                m_inventoryScroll = 0;
            else if (m_inventoryScroll > -freeSlots)
                m_inventoryScroll = m_inventory.Count - G.instance.m_rectInventoryLeftMax;
        }
    }

    /// <summary>
    /// Slot rectangles in m_rectInventory start at index 1. Slot n shows item m_inventoryScroll + n.
    /// </summary>
    public Obj PickInventoryObj(int xView, int yView)
    {
        // A hit counts only while the inventory is open and the point lies inside m_rectCamera.
        if (!G.instance.m_inventoryOpen || !G.instance.m_rectCamera.Contains(xView, yView))
            return null;
        int itemIndex = m_inventoryScroll;
        for (int slot = 0; slot < G.instance.m_rectInventoryLeftMax; ++slot)
        {
            // The loop stops at the end of the list, so a click on an empty slot after the last
            // item returns null.
            if (itemIndex >= m_inventory.Count)
                break;
            if (G.instance.m_rectInventory[slot + 1].Contains(xView, yView))
                return m_inventory[itemIndex];
            ++itemIndex;
        }
        return null;
    }

    /// <summary>
    /// Returns null unless m_useUnderObject is set and m_SceneObj.m_orientation indexes an
    /// existing sheet.
    /// </summary>
    public Router GetRouter()
    {
        if (!m_useUnderObject)
            return null;
        if (m_SceneObj == null)
            return null;
        if (m_SceneObj.m_listSheets == null)
            return null;
        if (m_SceneObj.m_listSheets.Length == 0 || m_SceneObj.m_orientation >= m_SceneObj.m_listSheets.Length)
            return null;
        Sheet sheet = m_SceneObj.m_listSheets[m_SceneObj.m_orientation];
        // The path comes from the m_RouterObstacles2 router of the sheet for the current
        // orientation.
        return sheet == null ? null : sheet.m_RouterObstacles2;
    }

    public void ClearPath()
    {
        // Nothing happens when GetRouter returns null, for example when m_useUnderObject is false.
        Router router = GetRouter();
        if (router == null)
            return;
        router.ClearPath();
    }

    public bool RunAdvanceEvents()
    {
        bool found = false;
        // Every event of type 22 runs, in array order. The result is true if at least one of them
        // ran.
        for (int index = 0; index < m_usersEvents.Length; ++index)
        {
            if (m_usersEvents[index].m_type == 22)
            {
                m_usersEvents[index].m_actions.Execute();
                found = true;
            }
        }
        return found;
    }

    public bool CallEvent(int type, string param1, string param2, bool alreadyFound = false, bool twice = false)
    {
        bool found = false;
        for (int index = 0; index < m_usersEvents.Length; ++index)
        {
            // First pass: every event with the same type and exactly the same two parameters runs.
            if (m_usersEvents[index].m_type == type && m_usersEvents[index].m_param1 == param1 && m_usersEvents[index].m_param2 == param2)
            {
                found = true;
                m_usersEvents[index].m_actions.Execute();
            }
        }
        // For type 5 with twice set, events stored with the parameters swapped also run. For
        // example, a call with "A" and "B" also fires an event stored as "B", "A".
        if (twice && type == 5)
        {
            for (int index = 0; index < m_usersEvents.Length; ++index)
            {
                if (m_usersEvents[index].m_type == type && m_usersEvents[index].m_param1 == param2 && m_usersEvents[index].m_param2 == param1)
                {
                    found = true;
                    m_usersEvents[index].m_actions.Execute();
                }
            }
        }
        // The fallbacks run only when nothing matched and the caller did not pass alreadyFound.
        // Events with this param1 and "*" as param2 run first. Only if none of those exist do
        // events with "*" in both parameters run.
        if (!found && !alreadyFound)
        {
            for (int index = 0; index < m_usersEvents.Length; ++index)
            {
                if (m_usersEvents[index].m_type == type && m_usersEvents[index].m_param1 == param1 && m_usersEvents[index].m_param2 == "*")
                {
                    found = true;
                    m_usersEvents[index].m_actions.Execute();
                }
            }
            if (!found)
            {
                for (int index = 0; index < m_usersEvents.Length; ++index)
                {
                    if (m_usersEvents[index].m_type == type && m_usersEvents[index].m_param1 == "*" && m_usersEvents[index].m_param2 == "*")
                    {
                        found = true;
                        m_usersEvents[index].m_actions.Execute();
                    }
                }
            }
        }
        // The result reports only events run in this call. The alreadyFound argument is not folded
        // into it.
        return found;
    }

    public void Draw()
    {
        // The path is drawn only when CanOpenMenu allows it. The inventory part below is drawn
        // regardless.
        if (G.instance.CanOpenMenu())
        {
            Router router = GetRouter();
            if (router != null && router.m_path.Count > 0)
            {
                // m_path is a flat x,y list and must have even length. A (0,0) cell is skipped. With
                // m_includesStart set, the first two cells are not drawn.
                int start = router.m_includesStart ? 4 : 0;
                Color lineColor = new Color(0.0f, 0.5f, 1f);
                // The shared material is white while the path is drawn and is set back to black
                // once the quads are drawn.
                G.m_blackMaterial.color = new Color(1f, 1f, 1f);
                // A line joins two consecutive cells only when they are more than one cell apart
                // on either axis; neighbouring cells get only their quads. A cell's pixel centre
                // is cell times 16 plus 7, shifted by the scene scroll, so cell (3,2) with a
                // scroll of 10 lands at (45,39).
                for (int index = start; index < router.m_path.Count - 2; index += 2)
                {
                    int x1 = router.m_path[index];
                    int y1 = router.m_path[index + 1];
                    int x2 = router.m_path[index + 2];
                    int y2 = router.m_path[index + 3];
                    if (x1 != 0 || y1 != 0)
                    {
                        if ((x2 != 0 || y2 != 0) && (Mathf.Abs(x1 - x2) > 1 || Mathf.Abs(y1 - y2) > 1))
                            G.m_graphicsDevice.DrawLine(x1 * 16 + 7 - G.instance.GetCurrentScene().m_scroll, y1 * 16 + 7, x2 * 16 + 7 - G.instance.GetCurrentScene().m_scroll, y2 * 16 + 7, lineColor, 3);
                    }
                }
                float aspect = G.m_ratioViewport;
                float viewWidth = G.instance.m_rectCamera.width;
                float viewHeight = G.instance.m_rectCamera.height;
                // Sizes are in normalized device units. 16 pixels across a view width w span 16 /
                // w * 2, scaled by the aspect ratio as the x positions are. A width of 320 with an
                // aspect of 1 gives 0.1.
                float quadWidth = 16f / viewWidth * 2f * aspect;
                float quadHeight = 16f / viewHeight * 2f;
                int quadCount = 0;
                int i;
                // The first pass counts only cells that are not (0,0), so the arrays below match
                // the quads written in the second pass exactly.
                for (i = start; i < router.m_path.Count; i += 2)
                {
                    if (router.m_path[i] != 0 || router.m_path[i + 1] != 0)
                        ++quadCount;
                }
                this.m_meshes[this.m_meshIndex].Clear(false);
                this.m_vertices = new Vector3[quadCount * 4];
                this.m_uvs = new Vector2[quadCount * 4];
                this.m_triangles = new int[quadCount * 6];
                i = start;
                int quad = 0;
                while (i < router.m_path.Count)
                {
                    int cellX = router.m_path[i];
                    int cellY = router.m_path[i + 1];
                    if (cellX != 0 || cellY != 0)
                    {
                        int px = cellX * 16 - G.instance.GetCurrentScene().m_scroll;
                        int py = cellY * 16;
                        int vertex = quad * 4;
                        int tri = quad * 6;
                        // Pixel x maps from 0 to viewWidth onto -1 to 1, times the aspect ratio.
                        // Pixel y is negated so that rows go downward. For example, px 160 in a
                        // width of 320 gives a left edge of 0.
                        float left = (px / viewWidth * 2f - 1f) * aspect;
                        float top = py / viewHeight * 2f - 1f;
                        this.m_vertices[vertex].x = left;
                        this.m_vertices[vertex].y = -top;
                        this.m_vertices[vertex + 1].x = left + quadWidth;
                        this.m_vertices[vertex + 1].y = -top;
                        this.m_vertices[vertex + 2].x = left + quadWidth;
                        this.m_vertices[vertex + 2].y = -(top + quadHeight);
                        this.m_vertices[vertex + 3].x = left;
                        this.m_vertices[vertex + 3].y = -(top + quadHeight);
                        this.m_vertices[vertex].z = 0.0f;
                        this.m_vertices[vertex + 1].z = 0.0f;
                        this.m_vertices[vertex + 2].z = 0.0f;
                        this.m_vertices[vertex + 3].z = 0.0f;
                        // V is 1 on the top edge and 0 on the bottom, so the texture runs upright
                        // across each quad.
                        this.m_uvs[vertex].x = 0.0f;
                        this.m_uvs[vertex].y = 1f;
                        this.m_uvs[vertex + 1].x = 1f;
                        this.m_uvs[vertex + 1].y = 1f;
                        this.m_uvs[vertex + 2].x = 1f;
                        this.m_uvs[vertex + 2].y = 0.0f;
                        this.m_uvs[vertex + 3].x = 0.0f;
                        this.m_uvs[vertex + 3].y = 0.0f;
                        // Each quad is two triangles, using vertices (0,1,2) and (2,3,0).
                        this.m_triangles[tri] = vertex;
                        this.m_triangles[tri + 1] = vertex + 1;
                        this.m_triangles[tri + 2] = vertex + 2;
                        this.m_triangles[tri + 3] = vertex + 2;
                        this.m_triangles[tri + 4] = vertex + 3;
                        this.m_triangles[tri + 5] = vertex;
                        ++quad;
                    }
                    i += 2;
                }
                // The background material for dialog options is used when one exists, and the
                // shared black material otherwise.
                UnityEngine.Material material = G.instance.m_backgroundDialogOptions == null ? G.m_blackMaterial : G.instance.m_backgroundDialogOptions.m_material;
                this.m_meshes[this.m_meshIndex].vertices = this.m_vertices;
                this.m_meshes[this.m_meshIndex].uv = this.m_uvs;
                this.m_meshes[this.m_meshIndex].triangles = this.m_triangles;
                if (this.m_meshes[this.m_meshIndex] != null)
                    G.m_graphicsDevice.DrawMesh(this.m_meshes[this.m_meshIndex], material);
                // Alternates between the two meshes, so the next call never clears the one just
                // passed to DrawMesh.
                this.m_meshIndex = 1 - this.m_meshIndex;
                G.m_blackMaterial.color = new Color(0.0f, 0.0f, 0.0f);
            }
        }
        // When the inventory is closed, only the path above is drawn.
        if (!G.instance.m_inventoryOpen)
            return;
        int itemIndex = m_inventoryScroll;
        int slot = 0;
        // Drawing stops at whichever comes first, the last slot or the last item, matching the
        // mapping in PickInventoryObj.
        for (; slot < G.instance.m_rectInventoryLeftMax && itemIndex < m_inventory.Count; ++slot)
        {
            Obj obj = m_inventory[itemIndex];
            if (obj != null && obj.m_sprite != null && obj.m_sprite.m_material != null)
                G.m_graphicsDevice.Draw(obj.m_sprite.m_material, G.instance.m_rectInventory[slot + 1], 1f);
            ++itemIndex;
        }
        // Portraits of the other players start two slots after the last item slot, and this player
        // is skipped. The loop ends when m_rectInventory runs out of rectangles.
        int portraitSlot = G.instance.m_rectInventoryLeftMax + 2;
        for (int playerIndex = 0; playerIndex < G.instance.m_itemPlayers.Length && portraitSlot < G.instance.m_rectInventory.Length; ++playerIndex)
        {
            Player player = G.instance.m_itemPlayers[playerIndex];
            if (player != this)
            {
                if (player != null && player.m_icon != null && player.m_icon.m_material != null)
                    G.m_graphicsDevice.Draw(player.m_icon.m_material, G.instance.m_rectInventory[portraitSlot], 1f);
                // The slot advances even for a null player or one without an icon, so each other
                // player keeps its position.
                ++portraitSlot;
            }
        }
    }

    /// <summary>
    /// A player takes part in the game when it is the current player or one of the inventory's
    /// players; the objects of other players stay hidden.
    /// </summary>
    public bool IsActive()
    {
        return this == G.instance.GetCurrentPlayer() || System.Array.IndexOf(G.instance.m_itemPlayers, this) != -1;
    }

    /// <summary>
    /// Called when this player's object is shown in a scene: the current player walks with that
    /// scene object, another player remembers the scene it is in.
    /// </summary>
    public void OnObjShown(Obj obj)
    {
        // Every scene is searched. If the object is displayed in several scenes, the last match
        // sets the field.
        for (int i = 0; i < G.instance.m_scenes.Length; i++)
        {
            SceneObj sceneObj = G.instance.m_scenes[i].GetObject(obj);
            if (sceneObj != null && sceneObj.m_iDisplay == 1)
            {
                if (this == G.instance.GetCurrentPlayer())
                    m_SceneObj = sceneObj;
                else
                    m_lastScene = sceneObj.m_scene;
            }
        }
    }
}
