// Stand-in for the engine's VRageRender: MyRenderProxy takes draw and render-object calls and draws nothing; render object ids are handed out and kept until removed, and the texture given to each one's material kept.
using System;
using System.Collections.Generic;
using System.Text;
using VRage.Utils;
using VRageMath;
using VRageRender.Messages;

namespace VRageRender
{
    public class MyRenderProfiler
    {
        /// <summary>
        /// Empty in this stub, so nothing is timed; the engine's render profiler records the block.
        /// </summary>
        public void StartProfilingBlock(string name) { }

        public void EndProfilingBlock() { }
    }

    public class MyDebugDrawBatchAABB : IDisposable
    {
        public void Add(ref BoundingBoxD box, Color color) { }

        public void Dispose() { }
    }

    public static class MyRenderProxy
    {
        private static readonly MyRenderProfiler Profiler = new MyRenderProfiler();
        private static readonly HashSet<uint> m_objects = new HashSet<uint>();
        private static uint m_nextId = 1;
        private static readonly Dictionary<(uint, string), string> m_materialTextures = new Dictionary<(uint, string), string>();

        public static IReadOnlyCollection<uint> RenderObjects => m_objects;

        private static uint NewObject()
        {
            var id = m_nextId++;
            m_objects.Add(id);
            return id;
        }

        public static MyRenderProfiler GetRenderProfiler() => Profiler;

        public static void WaitOneFrame() { }

        public static uint CreateLineBasedObject(string colorMetalTexture, string normalGlossTexture, string extensionTexture, string debugName = null) => NewObject();

        public static void UpdateLineBasedObject(uint id, Vector3D worldPointA, Vector3D worldPointB, LineObjectUvLayout layout = default) { }

        internal static uint CreateRenderEntity() => NewObject();

        public static void RemoveRenderObject(uint id) => m_objects.Remove(id);

        public static void RemoveRenderObject(ref uint id)
        {
            m_objects.Remove(id);
            id = uint.MaxValue;
        }

        public static void UpdateRenderEntity(uint id, Color? diffuseColor, Vector3? colorMaskHsv, float? dithering = null) { }

        public static void UpdateModelHighlight(uint id, string[] sectionNames, uint[] subpartIndices, Color? outlineColor, float thickness = -1, float pulseTimeInFrames = 0, int instanceIndex = -1) { }

        public static void UpdateModelProperties(uint id, int lod, int instanceIndex, string materialName, bool? enabled, Color? diffuseColor, float? emissivity) { }

        // The texture last given to each render object's material.
        public static IReadOnlyDictionary<(uint Id, string Material), string> MaterialTextures => m_materialTextures;

        /// <summary>
        /// Only records the texture name per object and material here; the engine's proxy sends the
        /// change to the render thread.
        /// </summary>
        public static void ChangeMaterialTexture(uint id, string materialName, string textureName, MyTextureType textureType) => m_materialTextures[(id, materialName)] = textureName;

        public static void CreateGeneratedTexture(string textureName, int width, int height, MyGeneratedTextureType type, int numMipLevels) { }

        public static void RenderOffscreenTextureToMaterial(uint id, string materialName, string offscreenTexture, Color? backgroundColor, MyTextureType textureType) { }

        public static void UnloadTexture(string textureName) { }

        public static void TakeScreenshot(Vector2 sizeMultiplier, string pathToSave, bool debug, bool ignoreSprites, bool showNotification) { }

        /// <summary>
        /// Draws nothing in this stub, like every empty draw and debug-draw call here; the engine's
        /// proxy queues such calls as messages for the render thread.
        /// </summary>
        public static void DrawSprite(string texture, ref RectangleF destination, bool scaleDestination, ref Rectangle? sourceRectangle, Color color, float rotation, Vector2 rightVector, ref Vector2 origin, SpriteEffects effects, float depth, bool waitTillLoaded = true, string targetTexture = null, SpriteBatchMode mode = SpriteBatchMode.Default) { }

        public static void DrawSprite(string textureName, Vector2 position, Vector2 size, Color color, MyGuiDrawAlignEnum align, float rotationAroundCenter, Vector2 rotationVector, float scale) { }

        public static void DrawString(MyStringHash font, Vector2 screenCoord, Color color, string text, float screenScale, float screenMaxWidth, string targetTexture = null, SpriteBatchMode mode = SpriteBatchMode.Default) { }

        public static void SpriteScissorPush(Rectangle screenRectangle) { }

        public static void SpriteScissorPop() { }

        public static void DebugClearPersistentMessages() { }

        public static void DebugDrawText2D(Vector2 screenCoord, string text, Color color, float scale, MyGuiDrawAlignEnum align = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, bool persistent = false, SpriteBatchMode mode = SpriteBatchMode.Default) { }

        public static void DebugDrawText3D(Vector3D worldCoord, string text, Color color, float scale, bool depthRead, MyGuiDrawAlignEnum align = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, int customViewProjection = -1, bool persistent = false, SpriteBatchMode mode = SpriteBatchMode.Default) { }

        public static void DebugDrawText3D(Vector3D worldCoord, string text, Color color, float scale) { }

        public static void DebugDrawLine2D(Vector2 pointFrom, Vector2 pointTo, Color colorFrom, Color colorTo) { }

        public static void DebugDrawLine3D(Vector3D pointFrom, Vector3D pointTo, Color colorFrom, Color colorTo, bool depthRead = false, bool persistent = false) { }

        public static void DebugDrawArrow3D(Vector3D pointFrom, Vector3D pointTo, Color colorFrom, Color? colorTo = null, bool depthRead = false, double tipScale = 0.1, string text = null, float textSize = 0.5f, bool persistent = false, double lineToHeadRatio = 0.5, float lineWidth = 1f) { }

        public static void DebugDrawSphere(Vector3D position, float radius, Color color, float alpha = 1f, bool depthRead = true, bool smooth = false, bool cull = true, bool persistent = false, bool shaded = false) { }

        public static void DebugDrawAABB(BoundingBoxD aabb, Color color, float alpha = 1f, float scale = 1f, bool depthRead = true, bool shaded = false, bool persistent = false) { }

        public static MyDebugDrawBatchAABB DebugDrawBatchAABB(MatrixD worldMatrix, Color color, bool depthRead = true, bool shaded = true) => new MyDebugDrawBatchAABB();

        public static void DebugDrawOBB(OrientedBoundingBoxD obb, Color color, float alpha, bool depthRead, bool smooth = false, bool persistent = false) { }

        public static void DebugDrawOBB(MatrixD matrix, Color color, float alpha, bool depthRead, bool smooth = false, bool persistent = false) { }

        public static void DebugDrawAxis(MatrixD matrix, float axisLength, bool depthRead, bool skipScale = false) { }

        public static void DebugDrawPoint(Vector3D position, Color color, bool depthRead, bool persistent = false) { }

        public static void DebugDrawCapsule(Vector3D p0, Vector3D p1, float radius, Color color, bool depthRead) { }

        public static void DebugDrawCone(Vector3D translation, Vector3D directionVector, Vector3D baseVector, Color color) { }

        public static void DebugDrawCylinder(MatrixD worldMatrix, Vector3D vertexA, Vector3D vertexB, float radius, Color color) { }

        public static void DebugDrawTriangle(Vector3D vertex0, Vector3D vertex1, Vector3D vertex2, Color color, bool smooth, bool depthRead, bool persistent = false) { }

        public static MyRenderMessageDebugDrawLine3DBatch DebugDrawLine3DOpenBatch() => new MyRenderMessageDebugDrawLine3DBatch();

        /// <summary>
        /// Ignores the batch in this stub, so its lines stay listed until it is disposed, whereas
        /// the engine's proxy hands the batch on for drawing.
        /// </summary>
        public static void DebugDrawLine3DSubmitBatch(MyRenderMessageDebugDrawLine3DBatch batch) { }

        public static MyRenderMessageDebugDrawTriangles PrepareDebugDrawTriangles() => new MyRenderMessageDebugDrawTriangles();

        public static void DebugDrawTriangles(MyRenderMessageDebugDrawTriangles batch, MatrixD? worldMatrix, bool depthRead, bool shaded) { }

        /// <summary>
        /// Only hands out a fresh render object id here; the engine's proxy also builds a debug
        /// mesh from the vertices.
        /// </summary>
        public static uint DebugDrawCreateMesh(string name, List<MyFormatPositionColor> vertices, MatrixD worldMatrix, float alpha = 1f, bool depthRead = true, bool shaded = true, bool persistent = false) => NewObject();

        public static void DebugDrawUpdateMesh(uint id, List<MyFormatPositionColor> vertices = null, MatrixD? worldMatrix = null, float alpha = 1f) { }
    }
}
