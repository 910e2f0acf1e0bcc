/*
 * Spins the dome about the world up axis every frame. Every 0.3 seconds it also sets the day or
 * night material to follow the scene model's NightMode flag.
 */
using System.Collections;
using UnityEngine;

namespace RentaRa
{
  public class SkyboxDome : MonoBehaviour
  {
    [Space]
    [SerializeField] private float rotationSpeed = 1;
    [SerializeField] private MeshRenderer domeRenderer;
    [SerializeField] private Material dayMaterial;
    [SerializeField] private Material nightMaterial;

    private SceneModel sceneModel;

    // Start is called before the first frame update
    private IEnumerator Start()
    {
      yield return null;
      sceneModel = Zalnorel.Global.PC.objMontage.GetSM();

      WaitForSeconds timeWait = new WaitForSeconds(0.3f);
      while (true)
      {
        domeRenderer.material = sceneModel.NightMode ? nightMaterial : dayMaterial;
        yield return timeWait;
      }
    }

    // Update is called once per frame
    private void Update()
    {
      // Scaling by deltaTime makes rotationSpeed degrees per second: the default of 1 gives one
      // full turn every 360 seconds.
      transform.Rotate(Vector3.up * rotationSpeed * Time.deltaTime);
    }
  }
}
