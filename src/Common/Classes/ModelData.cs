/*
 * Holds a model's name, intro animation and rotation flags, and its 3D view settings.
 */
namespace Common.Classes
{
    public class ModelData
    {
        public string name;
        public bool bIntroAni;
        public bool bRotation;

        // 3D View Mode
        public float fFoV;
        public float fZoomStepSize;
        public float fRotationSpeed;
    }
}
