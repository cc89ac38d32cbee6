/*
 * Base contract for scenes that take a configuration object: the expected config type, a default,
 * and a setter.
 */
using System;
using UnityEngine;

public abstract class ConfigurableScene : MonoBehaviour {
    public abstract Type ConfigType {
        get;
    }

    public abstract object DefaultConfig {
        get;
    }

	public abstract void Config(object config);
}
