/*
 * Connects the zoom, rotation and reset buttons and four settings sliders to the main manager.
 * Sliders start from the loaded configuration and write changes back into it; zoom changes the
 * stored model scale and then asks the model manager to apply it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToolManager : MonoBehaviour
{
    //referance
    [SerializeField] private TexSim3DManager mainManager;
    [SerializeField] private ModelManager modelManager;
    [SerializeField] private Slider sliderZoomLevel;
    [SerializeField] private Slider sliderRotationSpeed;
    [SerializeField] private Slider sliderDragSensitivity;
    [SerializeField] private Slider sliderMoveSensitivity;

    private void Start()
    {
        sliderZoomLevel.value = mainManager.pZoomStepSize;
        sliderRotationSpeed.value = mainManager.pRotationSpeed;
        sliderDragSensitivity.value = mainManager.pDragSensitivity;
        sliderMoveSensitivity.value = mainManager.pMoveSensitivity;
    }

    #region :: Button_Event
    public void runZoom(int nZoom)
    {
        if (nZoom > 0) //ZoomIn
        {
            // Scale stays within 0.1 to 10: at 9.8 with step 0.5, zooming in gives 10 rather than
            // 10.3.
            mainManager.pModelScale = Mathf.Clamp(mainManager.pModelScale + mainManager.pZoomStepSize, 0.1f, 10.0f);
        }
        else if (nZoom < 0) //ZoomOut
        {
            mainManager.pModelScale = Mathf.Clamp(mainManager.pModelScale - mainManager.pZoomStepSize, 0.1f, 10.0f);
        }
        else mainManager.pModelScale = 1.0f;

        // Runs on every path so the model picks up the new scale.
        modelManager.SetScale();
    }

    public void ZoomIn()
    {
        runZoom(1);
    }

    public void ZoomOut()
    {
        runZoom(-1);
    }

    public void Rotation()
    {
        mainManager.pRotation = !mainManager.pRotation;
    }

    public void ResetModel()
    {
        // Resets zoom and stops auto rotation before the model manager restores the model.
        runZoom(0);
        mainManager.pRotation = false;
        modelManager.ResetModel();
    }

    public void ZoomLevelChanged()
    {
        mainManager.pZoomStepSize = sliderZoomLevel.value;
    }

    public void RotationSpeedChanged()
    {
        mainManager.pRotationSpeed = sliderRotationSpeed.value;
    }

    public void DragSensitivityChanged()
    {
        mainManager.pDragSensitivity = sliderDragSensitivity.value;
    }

    public void MoveSensitivityChanged()
    {
        mainManager.pMoveSensitivity = sliderMoveSensitivity.value;
    }

    #endregion
}
