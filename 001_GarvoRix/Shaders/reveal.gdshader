// The playfield's picture (RevealLayer): masked to the grid's cells over a baked void sky, it shows
// the in-play mosaic on revealed cells, blends the whole field into the revealed mosaic by the reveal
// amount and adds a ward glow. TEXTURE is the revealed mosaic. The mask has one texel a cell: empty
// black, revealed red, line green, with a line join's legs in blue (right 1, left 2, down 4, up 8,
// over 15) and alpha 0 on the held-back line head.
shader_type canvas_item;

uniform sampler2D in_play : filter_linear;
uniform sampler2D mask : filter_nearest;
uniform sampler2D void_sky : filter_linear;
uniform vec2 grid_size = vec2(154.0, 88.0);
uniform vec4 empty_color : source_color;
uniform vec4 line_color : source_color;
uniform vec4 ward_color : source_color;
uniform float reveal = 0.0;
uniform float ward = 0.0;

// Half the width of a line's stroke (the band PlayfieldActorsRenderer draws the line head in), of
// a turning join's wider stroke and of the held-back head's hairline, in cells.
const float LINE_HALF = 0.25;
const float JOIN_HALF = 0.4;
const float HAIR_HALF = 0.08;

vec4 cell_at(vec2 cell) {
	return texture(mask, (floor(cell) + 0.5) / grid_size);
}

bool is_line(vec4 m) {
	return m.g > 0.5;
}

// Whether a stroke of half width `width` from the cell's middle toward `leg` covers the point `f`
// (0..1 across the cell).
bool on_leg(vec2 f, vec2 leg, float width) {
	vec2 d = f - 0.5;
	float along = dot(d, leg);
	float across = abs(dot(d, vec2(leg.y, leg.x)));
	return along >= -width && along <= 0.5 && across <= width;
}

void fragment() {
	vec2 cell = UV * grid_size;
	vec2 f = fract(cell);
	vec4 m = cell_at(cell);

	vec4 picture = texture(in_play, UV);
	vec2 sky = texture(void_sky, UV).rg;
	// Nebula tints the empty colour; star light is baked at half strength.
	vec3 dark = empty_color.rgb * (0.55 + 0.9 * sky.r) + vec3(sky.g * 2.0) * 0.6;
	vec4 colour = m.r > 0.5 ? picture : vec4(dark, 1.0);

	vec3 stroke = mix(line_color.rgb, ward_color.rgb, ward);
	if (is_line(m)) {
		// Under the stroke lies what the line cuts through: the void.
		colour = vec4(dark, 1.0);
		int legs = int(round(m.b * 15.0));
		// Only where a horizontal leg meets a vertical one is the stroke drawn wider.
		bool turns = (legs & 3) != 0 && (legs & 12) != 0;
		bool covered = false;
		if (m.a < 0.5) {
			// The held-back head: a hairline toward every neighbouring line or ground cell.
			covered = length(f - 0.5) <= HAIR_HALF * 1.5;
		}
		vec2 dirs[4] = vec2[4](vec2(1.0, 0.0), vec2(-1.0, 0.0), vec2(0.0, 1.0), vec2(0.0, -1.0));
		for (int i = 0; i < 4; i++) {
			vec4 n = cell_at(cell + dirs[i]);
			bool leg = legs > 0 ? (legs & (1 << i)) != 0 : (is_line(n) || n.r > 0.5);
			float width = m.a < 0.5 ? HAIR_HALF : (turns ? JOIN_HALF : LINE_HALF);
			covered = covered || (leg && on_leg(f, dirs[i], width));
		}
		if (covered) {
			colour = vec4(stroke, line_color.a);
		}
	} else if (ward > 0.0 && m.r < 0.5) {
		// The ward's glow spills from the line into the empty cells beside it.
		float glow = 0.0;
		for (int y = -1; y <= 1; y++) {
			for (int x = -1; x <= 1; x++) {
				if (is_line(cell_at(cell + vec2(float(x), float(y))))) {
					vec2 nearest = clamp(f, vec2(float(x), float(y)), vec2(float(x), float(y)) + 1.0);
					glow = max(glow, 1.0 - length(f - nearest));
				}
			}
		}
		colour.rgb += ward_color.rgb * 0.35 * ward * glow;
	}
	// At a universe's end the whole field, void and line included, turns into the revealed picture.
	COLOR = mix(colour, texture(TEXTURE, UV), reveal);
}
