// The ABG names of the action library and its neighbours are the QUABEREN classes under another
// prefix.
global using ABGAction = QUABERENAction;
global using ABGSequence = QUABERENAction;
global using ABGActionDelay = QUABERENActionDelay;
global using ABGActionSet = QUABERENActionSet;
global using ABGActionSequential = QUABERENActionSequential;
global using ABGActionMethod = QUABERENActionMethod;
global using ABGActionActivate = QUABERENActionActivate;
global using ABGActioniTween = QUABERENActioniTween;
global using ABGActionNGUITweenColor = QUABERENActionNGUITweenColor;
global using ABGActionNGUITweenColorAlpha = QUABERENActionNGUITweenColorAlpha;
global using ABGActionNGUITweenColorAlphaRecursive = QUABERENActionNGUITweenColorAlphaRecursive;
global using ABGActionNGUITweenColorRecursive = QUABERENActionNGUITweenColorRecursive;
global using ABGActionNGUITweenScale = QUABERENActionNGUITweenScale;
global using ABGAlertView = QUABERENAlertView;
global using ABGAlertViewButtonColor = QUABERENAlertViewButtonColor;
global using ABGAlpha = QUABERENAlpha;
global using ABGLuaManager = QUABERENLuaManager;
global using ABGTweenColor = QUABERENTweenColor;
