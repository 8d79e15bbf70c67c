// Refraction mask: drawn while the scene and the mask targets are both bound, it marks the ball in
// the mask target (COLOR1) and leaves the scene target (COLOR0) as it is.
float4x4 World;
float4x4 View;
float4x4 Projection;

struct VertexShaderOutput
{
    float4 Position : POSITION0;
};

struct PixelShaderOutput
{
    float4 Scene : COLOR0;
    float4 Mask : COLOR1;
};

VertexShaderOutput VertexShaderFunction(float4 position : POSITION0)
{
    VertexShaderOutput output;
    output.Position = mul(mul(mul(position, World), View), Projection);
    return output;
}

PixelShaderOutput PixelShaderFunction()
{
    PixelShaderOutput output;
    output.Scene = 0;
    output.Mask = 1;
    return output;
}

technique RefractionMask
{
    pass Pass1
    {
        ColorWriteEnable = 0;
        VertexShader = compile vs_2_0 VertexShaderFunction();
        PixelShader = compile ps_2_0 PixelShaderFunction();
    }
}
