/*
 * Moves one fog particle through a per-frame state machine: a hidden random wait, an expand from
 * the emitter toward a jittered target, an optional drift, then a collapse toward a jittered point
 * near the player. Initialize must run first; it sets the targets, the wait and the parent
 * emitter's destruction time. In each timed phase step counts down from 1 to 0, and amount =
 * curve(1 - step) drives position, tint and scale. Tint is written to the renderer's
 * sharedMaterial, which every renderer using that material shares.
 */
using UnityEngine;

public class FogParticleUnit : MonoBehaviour {
	
    public Color32 initialColor;
    public float initialScale;
    
    /// <summary>
    /// Seconds still to wait before showing, drawn from 0 to randomDeflection by Initialize.
    /// </summary>
    private float initialRandomDeflection;
    
    public float expandTime;
    public float expandRange;
    public float expandScale;
    public AnimationCurve expandCurve;
    public Color32 expandColor;

    public float floatingTime;

    public float collapseTime;
    public float collapseRange;
    public float collapseScale;
    public AnimationCurve collapseCurve;
    public Color32 collapseColor;

    public float floatingSpeed;
    public Color32 floatingColor;

    public effectState state;

    /// <summary>
    /// Phase progress: 1 at the start of a phase, at or below 0 at its end.
    /// </summary>
    private float step = 1.0f;
	// ▼▼▼ 화면 상 위치 변수 ▼▼▼
	private Vector3 initialPosition;
    private Vector3 expandTarget;
    private Vector3 collapseTarget;
    
	/// <summary>
	/// World position where the drift ended, the start of the collapse lerp.
	/// </summary>
	private Vector3 floatEndPosition = Vector3.zero;
	

    // ※ 해당 컴포넌트를 추가했을 때 실행
    void Awake() {
        float time = 1.0f;
        // Zero times default to 1 s so Expand and Collapse do not divide by zero; floatingTime
        // gets no default.
        if(expandTime == 0) {
            expandTime = time; 
        }
        if(collapseTime == 0) {
            collapseTime = time; 
        }
        
        GetComponent<Renderer>().sharedMaterial.SetColor("_TintColor", initialColor);
    }
    
    public void SetTime(float inTime) {
        expandTime = inTime;
        collapseTime = inTime; 
    }
    
    public void Initialize(Vector3 initialPosition, Vector3 expandTarget,Vector3 collapseTarget, float expandRange, float collapseRange, float randomDeflection) {
        this.initialPosition = initialPosition;

		state = effectState.wait;
        this.expandTarget = expandTarget;
        this.collapseTarget = collapseTarget;
        this.expandRange = expandRange;
        this.collapseRange = collapseRange;
        this.initialRandomDeflection = UnityEngine.Random.Range(0f, randomDeflection);
        step = 1.0f;
        this.gameObject.GetComponent<Renderer>().enabled = false;
        
        // Offsets lie in the XY plane: the expand target moves 10% to 100% of expandRange in a
        // random direction, the collapse target 50% to 100% of collapseRange.
        this.expandTarget += (new Vector3(Random.Range(-100f,100f), Random.Range(-100f,100f),0)).normalized * expandRange * Random.Range(0.1f,1f);
        this.collapseTarget += (new Vector3(Random.Range(-100f,100f), Random.Range(-100f,100f),0)).normalized * collapseRange * Random.Range(0.5f,1f);
        // Destroys the parent emitter, with all its particles, once the longest possible particle run
        // (full wait, float time at its +20% jitter) plus 0.5 s has passed.
        Destroy(transform.parent.gameObject, expandTime + Mathf.Max(0f, floatingTime) * 1.2f + collapseTime + randomDeflection + 0.5f);
        transform.localScale = Vector3.one * initialScale;
    }
    
    // ※ 매프레임 마다 실행
    void Update() {
        switch (state) {
            case effectState.wait:
                Wait();
                break;
            case effectState.expand:
                Expand();
                break;
            case effectState.flow:
			    Flow();
			break;
            case effectState.collapse:
                Collapse();
                break;
        }
    }
    
    private void Wait() {
        this.initialRandomDeflection -= Time.deltaTime;
        
        if(this.initialRandomDeflection <= 0) {
            this.gameObject.GetComponent<Renderer>().enabled = true;
            this.state = effectState.expand;
        }
    }
    
    private void Expand() {
        // With expandTime 1 s at 60 fps, step drops by about 0.0167 per frame, so the phase lasts
        // about 60 frames.
        step -= Time.deltaTime / expandTime;

        float amount = expandCurve.Evaluate(1.0f - step);

        transform.position = Vector3.Lerp(initialPosition, expandTarget, amount);

        GetComponent<Renderer>().sharedMaterial.SetColor("_TintColor", Color32.Lerp(initialColor, expandColor, amount));

        // The lerp above resets the position each frame, so this push along the expand direction
        // stays a fixed offset of floatingSpeed rather than accumulating; it is not scaled by
        // deltaTime.
        transform.localPosition += (expandTarget - initialPosition).normalized * floatingSpeed;

        transform.localScale = Vector3.one * Mathf.Lerp(initialScale, expandScale, amount);
        
        if (step <= 0) {
            // A negative floatingTime skips the drift; otherwise the drift time gets a one-time
            // jitter of up to 20% either way.
            if (floatingTime >= 0) {
                state = effectState.flow;
                step = 1;
                floatingTime *= UnityEngine.Random.Range(0.8f, 1.2f);
            } else {
                this.floatEndPosition = transform.position;
                state = effectState.collapse;
                step = 1;
            }
        }
    }

    private void Flow() {
        // With floatingTime 0 the float division gives infinity, so the drift ends on its first
        // frame.
        step -= Time.deltaTime / floatingTime;

        // Here the push accumulates, moving floatingSpeed units per frame along the expand
        // direction.
        transform.localPosition += (expandTarget - initialPosition).normalized * floatingSpeed;
        
        if (step <= 0) {
            this.floatEndPosition = transform.position;
            state = effectState.collapse;
            step = 1;
        }
    }
    
    /// <summary>
    /// Collapse sets no next state: step keeps falling below 0, and the particle stays until the
    /// parent emitter is destroyed.
    /// </summary>
    private void Collapse() {
        step -= Time.deltaTime / collapseTime;
        
        float amount = collapseCurve.Evaluate(1.0f - step);
        
        transform.position = Vector3.Lerp(floatEndPosition, collapseTarget, amount);

        // Tint starts from floatingColor, not the expandColor the expand phase ended on.
        GetComponent<Renderer>().sharedMaterial.SetColor("_TintColor", Color32.Lerp(floatingColor, collapseColor, amount));
        
        transform.localScale = Vector3.one * Mathf.Lerp(expandScale, collapseScale, amount);   
    }
}
