// Clears every bound target: a full-screen quad given in clip space, written black and transparent
// to both colour targets.
struct PixelShaderOutput
{
    float4 Color0 : COLOR0;
    float4 Color1 : COLOR1;
};

float4 VertexShaderFunction(float4 position : POSITION0) : POSITION0
{
    return position;
}

PixelShaderOutput PixelShaderFunction()
{
    PixelShaderOutput output;
    output.Color0 = 0;
    output.Color1 = 0;
    return output;
}

technique Clear
{
    pass Pass1
    {
        VertexShader = compile vs_2_0 VertexShaderFunction();
        PixelShader = compile ps_2_0 PixelShaderFunction();
    }
}
