/*
 * Every fifth frame, sets this object's energy recovery speed to one of two values depending on
 * whether its AI controller is in transformer state; both components are fetched once in Start.
 */
using UnityEngine;

public class RcvEnergyByTransformer : MonoBehaviour
{
    public float transformerRcvSpd;
    public float untransformerRcvSpd;

    private EnergyComponent _energyComp;
    private AIController _aiCtrl;

    private void Start()
    {
        _energyComp = GetComponent<EnergyComponent>();
        _aiCtrl = GetComponent<AIController>();
    }

    void Update()
    {
        if ((Time.frameCount % 5) != 0)
        {
            return;
        }

        _energyComp.EnergyRecoverSpeed = _aiCtrl.bTransformer ? transformerRcvSpd : untransformerRcvSpd;
    }
}
