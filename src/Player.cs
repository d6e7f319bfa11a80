using System.Collections.Generic;
using UnityEngine;

public class Player
{
    public string _1 = string.Empty;
    public bool m_dump;
    public bool _425 = true;
    public bool _426 = true;
    public bool _427;
    public bool _428;
    public bool _429;
    public UserEvent[] _402;
    public Sprite _397;
    public List<Obj> _55 = new List<Obj>();
    public Obj _405;
    public SceneObj _430;
    public int _355;
    public Scene m_lastScene;
    public int m_lastX1K = -1;
    public int m_lastY1K = -1;
    public int _70;
    public UnityEngine.Mesh[] _71 = new UnityEngine.Mesh[2];
    public Vector3[] _72;
    public Vector2[] _73;
    public int[] _74;

    /// <summary>
    /// Resets to an empty inventory. Each held item gets __56 on m_sprite and m_spriteEffect before the list is
    /// cleared. Scroll flags return to their defaults _425 and _426.
    /// </summary>
    public void __31()
    {
        __56();
        _430 = null;
        for (int i = 0; i < _55.Count; i++)
        {
            if (_55[i].m_sprite != null)
                _55[i].m_sprite.__56();
            if (_55[i].m_spriteEffect != null)
                _55[i].m_spriteEffect.__56();
        }
        _55.Clear();
        _405 = null;
        _428 = _425;
        _429 = _426;
        m_lastScene = null;
        m_lastX1K = -1;
        m_lastY1K = -1;
    }

    /// <summary>
    /// A missing item or scene is written as an empty string, so the matching load must accept an
    /// empty id.
    /// </summary>
    public void __32(JsonObj json)
    {
        json.AddString("uid", _1);
        json.AddBool("scroll", _428);
        json.AddBool("smooth", _429);
        json.AddString("obj", _405 == null ? string.Empty : _405.m_uid);
        json.AddString("lastScene", m_lastScene == null ? string.Empty : m_lastScene.m_uid);
        json.AddLong("lastX1K", m_lastX1K);
        json.AddLong("lastY1K", m_lastY1K);
        JsonArray jsonArray = json.AddArray("items");
        for (int i = 0; i < _55.Count; i++)
        {
            jsonArray.AddString(_55[i].m_uid);
        }
    }

    /// <summary>
    /// Fields are read in fixed order: two bools, item id, count, item ids, scene id, two ints. It
    /// must match the writer exactly. _1 is not read here.
    /// </summary>
    public void __33(Asset asset)
    {
        _428 = asset.ReadBool();
        _429 = asset.ReadBool();
        _405 = G.instance.GetObj(asset.ReadString());
        int i = asset.ReadUInt();
        for (int j = 0; j < i; j++)
        {
            __293(G.instance.GetObj(asset.ReadString()));
        }
        m_lastScene = G.instance.GetScene(asset.ReadString());
        m_lastX1K = asset.ReadUInt();
        m_lastY1K = asset.ReadUInt();
    }

    /// <summary>
    /// Items are optional. Without "items" the list is left as is. Ids are added through __293, so
    /// duplicates already held are skipped.
    /// </summary>
    public void __34(JsonObj json)
    {
        _428 = json.GetBool("scroll");
        _429 = json.GetBool("smooth");
        _405 = G.instance.GetObj(json.GetString("obj"));
        m_lastScene = G.instance.GetScene(json.GetString("lastScene"));
        m_lastX1K = json.GetInt("lastX1K");
        m_lastY1K = json.GetInt("lastY1K");
        JsonArray jsonArray = json.GetArray("items", false);
        if (jsonArray == null)
            return;
        for (int i = 0; i < jsonArray.Count(); i++)
        {
            __293(G.instance.GetObj(jsonArray.GetString(i)));
        }
    }

    public void __55()
    {
    }

    public void __56()
    {
        _355 = 0;
    }

    public bool __292()
    {
        return _1 == string.Empty;
    }

    /// <summary>
    /// Null and already held items are ignored. In dump mode the item is listed without loading its
    /// resources. If the graphics file cannot be opened, the item is still added.
    /// </summary>
    public void __293(Obj obj)
    {
        if (obj == null)
            return;
        if (_55.IndexOf(obj) != -1)
            return;
        _55.Add(obj);
        if (m_dump)
            return;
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

    /// <summary>
    /// The scroll offset is re-clamped before the resources are released, so the bar never starts
    /// past the shortened list.
    /// </summary>
    public void __294(Obj obj)
    {
        int index = _55.IndexOf(obj);
        if (index == -1)
            return;
        _55.RemoveAt(index);
        __296();
        if (m_dump)
            return;
        if (obj.m_sprite != null)
            obj.m_sprite.__56();
        if (obj.m_spriteEffect == null)
            return;
        obj.m_spriteEffect.__56();
    }

    public bool __295(Obj obj)
    {
        if (obj == null)
            return false;
        return _55.IndexOf(obj) != -1;
    }

    /// <summary>
    /// Clamps _355 so the last page is full. With 5 slots and 8 items, freeSlots is -3 and an
    /// offset of 6 becomes 3. When all items fit, the offset is 0.
    /// </summary>
    public void __296()
    {
        if (_355 < 0)
        {
            _355 = 0;
        }
        else
        {
            int freeSlots = G.instance.m_rectInventoryLeftMax - _55.Count;
            if (freeSlots >= 0)
                _355 = 0;
            else if (_355 > -freeSlots)
                _355 = _55.Count - G.instance.m_rectInventoryLeftMax;
        }
    }

    /// <summary>
    /// Slot rectangles in _177 start at index 1. Slot n shows item _355 + n.
    /// </summary>
    public Obj __297(int xView, int yView)
    {
        if (!G.instance.m_takeActions || !G.instance.m_rectCamera.Contains(xView, yView))
            return null;
        int itemIndex = _355;
        for (int slot = 0; slot < G.instance.m_rectInventoryLeftMax; ++slot)
        {
            if (itemIndex >= _55.Count)
                break;
            if (G.instance.m_rectInventory[slot + 1].Contains(xView, yView))
                return _55[itemIndex];
            ++itemIndex;
        }
        return null;
    }

    /// <summary>
    /// Returns null unless _427 is set and _569 indexes an existing sheet.
    /// </summary>
    public Router __176()
    {
        if (!_427)
            return null;
        if (_430 == null)
            return null;
        if (_430.m_listSheets == null)
            return null;
        if (_430.m_listSheets.Length == 0 || _430._569 >= _430.m_listSheets.Length)
            return null;
        Sheet obj = _430.m_listSheets[_430._569];
        return obj == null ? (Router)null : obj.m_RouterObstacles2;
    }

    public void __298()
    {
        Router router = __176();
        if (router == null)
            return;
        router.__307();
    }

    /// <summary>
    /// Fires every type 22 trigger, not just the first.
    /// </summary>
    public bool __299()
    {
        bool found = false;
        for (int index = 0; index < _402.Length; ++index)
        {
            if (_402[index]._56 == 22)
            {
                _402[index]._51.__389();
                found = true;
            }
        }
        return found;
    }

    /// <summary>
    /// Every matching trigger fires. Order: exact (param1, param2); for type 5 with twice, also
    /// swapped. Then, only if nothing fired and alreadyFound is false: (param1, "*"); then ("*",
    /// "*") only if still nothing.
    /// </summary>
    public bool __286(int type, string param1, string param2, bool alreadyFound = false, bool twice = false)
    {
        bool found = false;
        for (int index = 0; index < _402.Length; ++index)
        {
            if (_402[index]._56 == type && _402[index]._650 == param1 && _402[index]._651 == param2)
            {
                found = true;
                _402[index]._51.__389();
            }
        }
        if (twice && type == 5)
        {
            for (int index = 0; index < _402.Length; ++index)
            {
                if (_402[index]._56 == type && _402[index]._650 == param2 && _402[index]._651 == param1)
                {
                    found = true;
                    _402[index]._51.__389();
                }
            }
        }
        if (!found && !alreadyFound)
        {
            for (int index = 0; index < _402.Length; ++index)
            {
                if (_402[index]._56 == type && _402[index]._650 == param1 && _402[index]._651 == "*")
                {
                    found = true;
                    _402[index]._51.__389();
                }
            }
            if (!found)
            {
                for (int index = 0; index < _402.Length; ++index)
                {
                    if (_402[index]._56 == type && _402[index]._650 == "*" && _402[index]._651 == "*")
                    {
                        found = true;
                        _402[index]._51.__389();
                    }
                }
            }
        }
        return found;
    }

    public void __30()
    {
        if (G.instance.CanOpenMenu())
        {
            Router router = __176();
            if (router != null && router._435.Count > 0)
            {
                // _435 is a flat x,y list and must have even length. A (0,0) cell is skipped. With
                // _443 set, the first two cells are not drawn.
                int start = router._443 ? 4 : 0;
                Color lineColor = new Color(0.0f, 0.5f, 1f);
                G.m_blackTexture.color = new Color(1f, 1f, 1f);
                // Count - 2 keeps index + 3 in range.
                for (int index = start; index < router._435.Count - 2; index += 2)
                {
                    int x1 = router._435[index];
                    int y1 = router._435[index + 1];
                    int x2 = router._435[index + 2];
                    int y2 = router._435[index + 3];
                    if (x1 != 0 || y1 != 0)
                    {
                        // Adjacent cells are left to the tiles. A line joins cell centres (cell *
                        // 16 + 7) only across a gap wider than one cell.
                        if ((x2 != 0 || y2 != 0) && (Mathf.Abs(x1 - x2) > 1 || Mathf.Abs(y1 - y2) > 1))
                            G.m_graphicsDevice.DrawLine(x1 * 16 + 7 - G.instance.GetCurrentScene().m_scroll, y1 * 16 + 7, x2 * 16 + 7 - G.instance.GetCurrentScene().m_scroll, y2 * 16 + 7, lineColor, 3);
                    }
                }
                float aspect = G.m_ratioViewport;
                float viewWidth = G.instance.m_rectCamera.width;
                float viewHeight = G.instance.m_rectCamera.height;
                // 16 pixels in clip space. With viewWidth 320 and aspect 1, a tile is 0.1 wide.
                float quadWidth = 16f / viewWidth * 2f * aspect;
                float quadHeight = 16f / viewHeight * 2f;
                int quadCount = 0;
                int i;
                // Counted first so the vertex and index arrays are sized exactly.
                for (i = start; i < router._435.Count; i += 2)
                {
                    if (router._435[i] != 0 || router._435[i + 1] != 0)
                        ++quadCount;
                }
                this._71[this._70].Clear(false);
                this._72 = new Vector3[quadCount * 4];
                this._73 = new Vector2[quadCount * 4];
                this._74 = new int[quadCount * 6];
                i = start;
                int quad = 0;
                while (i < router._435.Count)
                {
                    int cellX = router._435[i];
                    int cellY = router._435[i + 1];
                    if (cellX != 0 || cellY != 0)
                    {
                        int px = cellX * 16 - G.instance.GetCurrentScene().m_scroll;
                        int py = cellY * 16;
                        int vertex = quad * 4;
                        int tri = quad * 6;
                        float left = (px / viewWidth * 2f - 1f) * aspect;
                        float top = py / viewHeight * 2f - 1f;
                        this._72[vertex].x = left;
                        // Y is negated because pixel rows grow downward.
                        this._72[vertex].y = -top;
                        this._72[vertex + 1].x = left + quadWidth;
                        this._72[vertex + 1].y = -top;
                        this._72[vertex + 2].x = left + quadWidth;
                        this._72[vertex + 2].y = -(top + quadHeight);
                        this._72[vertex + 3].x = left;
                        this._72[vertex + 3].y = -(top + quadHeight);
                        this._72[vertex].z = 0.0f;
                        this._72[vertex + 1].z = 0.0f;
                        this._72[vertex + 2].z = 0.0f;
                        this._72[vertex + 3].z = 0.0f;
                        this._73[vertex].x = 0.0f;
                        this._73[vertex].y = 1f;
                        this._73[vertex + 1].x = 1f;
                        this._73[vertex + 1].y = 1f;
                        this._73[vertex + 2].x = 1f;
                        this._73[vertex + 2].y = 0.0f;
                        this._73[vertex + 3].x = 0.0f;
                        this._73[vertex + 3].y = 0.0f;
                        this._74[tri] = vertex;
                        this._74[tri + 1] = vertex + 1;
                        this._74[tri + 2] = vertex + 2;
                        this._74[tri + 3] = vertex + 2;
                        this._74[tri + 4] = vertex + 3;
                        this._74[tri + 5] = vertex;
                        ++quad;
                    }
                    i += 2;
                }
                UnityEngine.Material material = G.instance.m_backgroundDialogOptions == null ? G.m_blackTexture : G.instance.m_backgroundDialogOptions.m_material;
                this._71[this._70].vertices = this._72;
                this._71[this._70].uv = this._73;
                this._71[this._70].triangles = this._74;
                if ((UnityEngine.Object)this._71[this._70] != (UnityEngine.Object)null)
                    G.m_graphicsDevice.DrawMesh(this._71[this._70], material);
                // Alternates between the two meshes, so the next call never clears the one just
                // passed to DrawMesh.
                this._70 = 1 - this._70;
                G.m_blackTexture.color = new Color(0.0f, 0.0f, 0.0f);
            }
        }
        if (!G.instance.m_takeActions)
            return;
        int itemIndex = _355;
        int slot = 0;
        for (; slot < G.instance.m_rectInventoryLeftMax && itemIndex < _55.Count; ++slot)
        {
            Obj obj = _55[itemIndex];
            if (obj != null && obj.m_sprite != null && (UnityEngine.Object)obj.m_sprite.m_material != (UnityEngine.Object)null)
                G.m_graphicsDevice.Draw(obj.m_sprite.m_material, G.instance.m_rectInventory[slot + 1], 1f);
            ++itemIndex;
        }
        // Other players' icons follow the item slots. Null entries still take a slot; only this
        // player is skipped.
        int portraitSlot = G.instance.m_rectInventoryLeftMax + 2;
        for (int playerIndex = 0; playerIndex < G.instance.m_itemPlayers.Length && portraitSlot < G.instance.m_rectInventory.Length; ++playerIndex)
        {
            Player player = G.instance.m_itemPlayers[playerIndex];
            if (player != this)
            {
                if (player != null && player._397 != null && (UnityEngine.Object)player._397.m_material != (UnityEngine.Object)null)
                    G.m_graphicsDevice.Draw(player._397.m_material, G.instance.m_rectInventory[portraitSlot], 1f);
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
        for (int i = 0; i < G.instance.m_scenes.Length; i++)
        {
            SceneObj sceneObj = G.instance.m_scenes[i].GetObject(obj);
            if (sceneObj != null && sceneObj.m_iDisplay == 1)
            {
                if (this == G.instance.GetCurrentPlayer())
                    _430 = sceneObj;
                else
                    m_lastScene = sceneObj.m_scene;
            }
        }
    }
}
