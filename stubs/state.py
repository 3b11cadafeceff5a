"""Stand-in helper: a scale stand-in's reading comes from its state file, words key=value, read
again at every answer, so that the reading can be changed while the stand-in runs. Keys that the
file lacks keep their defaults."""


def read(path, defaults):
    state = dict(defaults)
    try:
        with open(path) as f:
            for word in f.read().split():
                key, _, value = word.partition("=")
                if key in state:
                    state[key] = value
    except OSError:
        pass
    return state
