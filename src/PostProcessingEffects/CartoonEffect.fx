parameter World
parameter View
parameter Projection
parameter Texture
technique Toon
technique NormalDepth
