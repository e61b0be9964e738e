#!/bin/sh
# Makes the module files the module server serves: the six DSI sentences per language, spoken with
# espeak-ng (fast), 44.1 kHz mono 16-bit WAV holding 8-bit samples peaking at -9 dB so the zips stay
# small (the app standardizes their level), and a short noise for the audio assessment (48 kHz mono
# 32-bit WAV, as the app reads it). Needs espeak-ng, sox and zip (Debian packages).
set -e
cd "$(dirname "$0")"
tmp=$(mktemp -d)
speak() # voice prefix sentences...
{
    voice=$1; prefix=$2; shift 2; i=1
    for sentence in "$@"; do
        espeak-ng -v "$voice" -s 380 -w "$tmp/raw.wav" "$sentence"
        sox -D "$tmp/raw.wav" -r 44100 -b 8 -c 1 "$tmp/q.wav" gain -n -9 silence 1 0.02 1% reverse silence 1 0.02 1% reverse
        sox -D "$tmp/q.wav" -b 16 "$tmp/$prefix$i.wav"
        i=$((i + 1))
    done
}
speak en DSI_ "Agree with him only to find out" "Down by the time is real enough" "Go change your car color is red" \
    "Women view men with green paper should" "Built the government with a force almost" "Small boat with a picture has become"
speak es DSI_SP "Que ignora el fin principal es lograr" "La puerta ancha para ser mas rápido" "Gusta mucho comer te da mucho para" \
    "Cuarto golpe de estado y el campo" "Siempre y corre mucho mas bonito que" "Confianza en mi alma queda dentro de"
rm -f DSI.zip DSI_SP.zip
(cd "$tmp" && zip -q -9 -X "$OLDPWD/DSI.zip" DSI_[0-9].wav && zip -q -9 -X "$OLDPWD/DSI_SP.zip" DSI_SP*.wav)
sox -D -n -r 48000 -b 32 -c 1 SSN_babble_s.wav synth 0.25 pinknoise vol 0.2
rm -rf "$tmp"
