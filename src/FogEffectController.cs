/*
 * Spawns a burst of fog particles from this emitter toward the player. Start calls Fire, which
 * finds the scene's PlayerSprite and clones the template particle a random number of times as
 * children of this emitter. Fire then hands each clone this emitter's position as its start and
 * the player's position as its collapse centre through FogParticleUnit.Initialize. The template is
 * then scheduled for destruction after one full particle run.
 */
using UnityEngine;

public class FogEffectController : MonoBehaviour {
    public GameObject particle;
    
    public bool mbNextFogSlow;
    
    public int minEmitCount;
    public int maxEmitCount;
    
    public float randomDeflection;
    
    public float expandRange;
    public float collapseRange;
    
    private float step;
    // ▼▼▼ 화면 상 위치 변수 ▼▼▼
	private Vector3 initialPosition;
    private Vector3 expandTarget;
    private Vector3 collapseTarget;
    
    // ※ 해당 컴포넌트를 추가했을 때 실행
    void Start() {
        Fire();
    }
    
    private void Initialize() {
    }

    public void Fire() {
        PlayerSprite target = (PlayerSprite)FindObjectOfType(typeof(PlayerSprite));

        for (int i = 0; i < Random.Range(minEmitCount, maxEmitCount); i++) {
            GameObject g = Instantiate(particle, particle.transform.position, particle.transform.rotation) as GameObject;
            g.SetActive(true);
            g.transform.parent = this.transform;
            g.transform.localScale = particle.transform.localScale;
            FogParticleUnit fgu = g.GetComponent<FogParticleUnit>();
            // Each clone later offsets both centres at random within expandRange and
            // collapseRange.
            fgu.Initialize(this.transform.position, this.transform.position, target.transform.position, expandRange, collapseRange, randomDeflection);
            
        }
        FogParticleUnit oriFpu = particle.GetComponent<FogParticleUnit>();
        // Uses the template's own phase timings, plus the full possible random wait and 0.5 s of
        // margin.
        Destroy(particle, oriFpu.expandTime + oriFpu.collapseTime + oriFpu.floatingTime + randomDeflection + 0.5f);
    }

    /// <summary>
    /// Editor view of the ranges: red for the collapse radius, green for the expand radius.
    /// </summary>
    void OnDrawGizmosSelected() {
        Gizmos.color = new Color(1f,0f,0f,0.3f);
        Gizmos.DrawSphere(transform.position, this.collapseRange);
        
        Gizmos.color = new Color(0f,1f,0f,0.3f);
        Gizmos.DrawSphere(transform.position, this.expandRange);
        
    }
}
