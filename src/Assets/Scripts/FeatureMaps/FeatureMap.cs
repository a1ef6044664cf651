using UnityEngine;
using App.Globals;
using AppControl;
using ClientFeatures;
using Geometry;
using LightmapTransfer;

public class FeatureMap : MonoBehaviour
{
    public Texture2D Bitmap;
    public TextureSwitcher TextureSwitchAndLoad;

    /// <summary> Amount of texels for the y-Axis. </summary>
    protected int bitmapHeight;
    protected Vector2 inverseCellSize;
    /// <summary> Amount of texels for the x-Axis. </summary>
    protected int bitmapWidth;
    protected Vector2 boundsMax;
    protected Vector2 boundsMin;
    protected Vector2 initialBoundsMin;
    protected int cellCount;
    protected float boundsDepth;
    protected Vector2 cellSize;
    protected float boundsWidth;

    // editor settings
    /// <summary> Mirror the result along x-axis </summary>
    public bool FlipHorizontal = true;
    /// <summary> Mirror the result along y-axis </summary>
    public bool FlipVertical = true;
    /// <summary> Name of the feature map </summary>
    public string Name = "FeatureMap";
    protected Color invalidColor = new Color(-1f, -1f, -1f);

    /// <summary>
    ///     Calculate all needed data for lookup and display purpose. call only once after new feature maps has been
    ///     inititalized.
    /// </summary>
    public void Awake()
    {
        if (TextureSwitchAndLoad == null)
            InitializeFromMesh();
    }

    /// <summary>
    ///     get feature from position, returns false if not in area. If area && data available, parameter return has
    ///     appropriate value
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="color"></param>
    /// <returns>out color</returns>
    public bool TrySampleFeature(Vector3Data pos, out Color color, bool blendNeighbours = false)
    {
        return TrySampleFeature(new Vector2(pos.X, pos.Z), out color, blendNeighbours);
    }


    public bool TrySampleFeature(Vector2 pos, out Color color, bool blendNeighbours = false)
    {
        if (Global.IsRuntimeFlagEnabled(AdConfig.IgnoreMissingFeatureMaps) && (Bitmap == null))
        {
            color = Color.white;
            return true;
        }
        color = new Color();
        if (pos.x < boundsMin.x || pos.x >= boundsMax.x ||
            pos.y < boundsMin.y || pos.y >= boundsMax.y)
            return false;

        float xfloat = (pos.x - boundsMin.x)/boundsWidth*bitmapWidth;
        float yfloat = (pos.y - boundsMin.y)/boundsDepth*bitmapHeight;
        if (FlipHorizontal)
            xfloat = MathUtil.Abs(xfloat - (Bitmap.width - 1));
        if (FlipVertical)
            yfloat = MathUtil.Abs(yfloat - (Bitmap.height - 1));
        int x = (int) xfloat;
        int y = (int) yfloat;
        if (x < 0 || x >= bitmapWidth || y < 0 || y >= bitmapHeight)
        {
            Global.LogErrorMessage("FeatureMap::GetFeature() bad coords", null);
            return false;
        }

        // linear region between four points
        float cx = xfloat - x;
        float cy = yfloat - y;
        if (blendNeighbours)
        {
            Color[,] pix = new Color[2,2];
            pix[0, 0] = Bitmap.GetPixel(x, y);
            if (x < bitmapWidth - 1)
                pix[1, 0] = Bitmap.GetPixel(x + 1, y);
            else
                pix[1, 0] = pix[0, 0];

            if (x < bitmapWidth - 1 && y < bitmapHeight - 1)
                pix[1, 1] = Bitmap.GetPixel(x + 1, y + 1);
            else
                pix[1, 1] = pix[1, 0];

            if (y < bitmapHeight - 1)
                pix[0, 1] = Bitmap.GetPixel(x, y + 1);
            else
                pix[0, 1] = pix[0, 0];

            for (int i = 0; i < 4; i++)
            {
                float t1 = (1.0f - cx)*pix[0, 0][i] + cx*pix[1, 0][i];
                float t2 = (1.0f - cx)*pix[0, 1][i] + cx*pix[1, 1][i];
                color[i] = (1.0f - cy)*t1 + cy*t2;
            }
        }
        else
        {
            color = Bitmap.GetPixel(x, y);
        }

        return true;
    }

    /// <summary>
    /// Calculate all needed data for lookup and display purpose. call only once after new feature maps has been
    /// inititalized.
    /// </summary>
    public void InitializeFromMesh()
    {
        GameObject go = gameObject;

        if (TextureSwitchAndLoad != null)
        {
            Bitmap = TextureSwitchAndLoad.Texture;
        }
        if (Bitmap == null)
        {
            Global.Fail("FeatureMap: Bitmap is missing");
            return;
        }
        bitmapWidth = Bitmap.width;
        bitmapHeight = Bitmap.height;

        MeshFilter mc = go.GetComponent<MeshFilter>();
        if (mc == null)
        {
            Global.Fail("FeatureMap: mapObject doesn't contain a MeshFilter");
            return;
        }
        Vector3 worldPos = go.transform.TransformPoint(mc.sharedMesh.vertices[0]);
        // save initial values
        boundsMin.x = boundsMax.x = worldPos.x;
        boundsMin.y = boundsMax.y = worldPos.z;
        for (int i = 1; i < mc.sharedMesh.vertices.Length; i++)
        {
            worldPos = go.transform.TransformPoint(mc.sharedMesh.vertices[i]);
            if (worldPos.x > boundsMax.x)
                boundsMax.x = worldPos.x;
            if (worldPos.x < boundsMin.x)
                boundsMin.x = worldPos.x;
            if (worldPos.z > boundsMax.y)
                boundsMax.y = worldPos.z;
            if (worldPos.z < boundsMin.y)
                boundsMin.y = worldPos.z;
        }
        initialBoundsMin = boundsMin;

        // saving data for performance boost
        cellSize.x = (boundsMax.x - boundsMin.x)/Bitmap.width;
        cellSize.y = (boundsMax.y - boundsMin.y)/Bitmap.height;

        inverseCellSize.x = 1.0f/cellSize.x;
        inverseCellSize.y = 1.0f/cellSize.y;

        boundsWidth = boundsMax.x - boundsMin.x;
        boundsDepth = boundsMax.y - boundsMin.y;
    }
}
