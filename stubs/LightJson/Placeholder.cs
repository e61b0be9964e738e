namespace LightJson { }
